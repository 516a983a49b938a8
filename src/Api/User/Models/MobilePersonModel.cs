/*
 * Person record exchanged with the server, with defaults for new people and its own equality rule.
 * MobileResponseModel and SyncResponse wrap it in server replies.
 */
using System.Collections.Generic;
using System;

namespace Snitch.Api.User.Models;

[Serializable]
public class MobilePersonModel : ICloneable
{
    public int PersonId { get; set; }
    public string Name { get; set; }
    public string Surename { get; set; }
    public string Patronymic { get; set; }
    public string Company { get; set; }
    public int ClientId { get; set; }
    public int PositionId { get; set; }
    public int OfficeId { get; set; }
    public bool OurEmployee { get; set; }
    public DateTime BirthDay { get; set; }
    public int FileVolume { get; set; }
    public int AttachmentVolume { get; set; }
    public List<ContactInformationModel> contactInformationModels { get; set; }

    /// <summary>
    /// A new person starts with ClientId, PositionId and OfficeId set to 1, FileVolume 5, the
    /// current date and time as BirthDay, and two contact rows typed Phone and Email whose Value is
    /// null.
    /// </summary>
    public MobilePersonModel()
    {
        ClientId = 1;
        PositionId = 1;
        OfficeId = 1;
        OurEmployee = false;
        BirthDay = DateTime.Now;
        FileVolume = 5;

        contactInformationModels = new List<ContactInformationModel>();
        contactInformationModels.Add(new ContactInformationModel() { Type = "Phone" });
        contactInformationModels.Add(new ContactInformationModel() { Type = "Email" });
    }

    /// <summary>
    /// MemberwiseClone is shallow: the clone shares the same contactInformationModels list, so
    /// adding or editing contacts on one shows on the other.
    /// </summary>
    public object Clone()
    {
        return MemberwiseClone();
    }

    /// <summary>
    /// Defined as the negation of ==, so it follows the same rules.
    /// </summary>
    public static bool operator !=(MobilePersonModel mobilePersonModel1, MobilePersonModel mobilePersonModel2)
    {
        return !(mobilePersonModel1 == mobilePersonModel2);
    }

    /// <summary>
    /// Equal when Name, Surename and Patronymic match and every contact value on each side appears
    /// among the other's; contact types, order, repeats, ids and all other fields are ignored. For
    /// example, values "a","b" against "b","a","a" compare equal, and two new instances compare
    /// equal because both hold only null values. Two nulls are equal; a null and a non-null are
    /// not.
    /// </summary>
    public static bool operator ==(MobilePersonModel mobilePersonModel1, MobilePersonModel mobilePersonModel2)
    {
        bool result = true;

        if (mobilePersonModel1 is null && mobilePersonModel2 is null) return true;

        if (mobilePersonModel1 is not null && mobilePersonModel2 is null) return false;

        if (mobilePersonModel1 is null && mobilePersonModel2 is not null) return false;

        if (mobilePersonModel1.Name != mobilePersonModel2.Name) result = false;

        if (mobilePersonModel1.Surename != mobilePersonModel2.Surename) result = false;

        if (mobilePersonModel1.Patronymic != mobilePersonModel2.Patronymic) result = false;

        foreach (var contactModel in mobilePersonModel1.contactInformationModels)
        {
            bool flag = false;

            foreach (var contactModel2 in mobilePersonModel2.contactInformationModels)
                if (contactModel.Value == contactModel2.Value)
                    flag = true;

            if (!flag) result = false;
        }

        foreach (var contactModel2 in mobilePersonModel2.contactInformationModels)
            if (!mobilePersonModel1.contactInformationModels.Exists(contactModel => contactModel.Value == contactModel2.Value))
                result = false;

        return result;
    }
}

[Serializable]
public class MobileResponseModel
{
    public MobilePersonModel personModel { get; set; }
    public MobilePersonModel itDirectorModel { get; set; }
    public MobilePersonModel contactPersonModel { get; set; }
}
[Serializable]
public class SyncResponse
{
    public bool WasSynced { get; set; }
    public string Message { get; set; }
    public int PersonId { get; set; }
    public MobilePersonModel MobilePersonModel { get; set; }
    public CheckPersonModelStatus CheckPersonModelStatus { get; set; }
}
