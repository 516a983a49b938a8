/*
 * Calls an ID service with HTTP POST, either to ask whether a public ID exists or to get a public
 * ID for this device. CheckPublicId finds the service address itself by passing AddressStorage
 * data through Dilettante.DeShifrovka, and it retries a bounded number of times. Both GetPublicId
 * overloads take the address from the caller. The two-argument overload retries until it succeeds,
 * and the three-argument overload makes a single attempt and returns the raw result.
 */
using Snitch.Client.Service;
using Snitch.Core;
using Snitch.Core.Utilities;
using Microsoft.Win32;
using System;
using System.Threading.Tasks;
using Snitch.Api.Http;

namespace Snitch.Api.IdApi
{
    public class IdApiManager
    {
        public static async Task<Result<bool>> CheckPublicId(ulong publicID)
        {
            var addressStorage = AddressStorage.GetAddressStorage();

            var addressPack = Dilettante.DeShifrovka<AddressPack>(addressStorage.LVIDAdrresses);
            // Only the first entry of the unpacked address list is used as the ID service
            // endpoint.
            var IdApiConnectInfo = addressPack.Adrresses[0];

            var Request = new CheckPublicIdRequestModel()
            {
                PublicID = publicID
            };
            // Starts as a failure so the variable is definitely assigned before the final return,
            // which the compiler cannot prove from the loop alone.
            Result<CheckPublicIdResponseModel> result = Result.Fail<CheckPublicIdResponseModel>("");
            for (int I = 0; I < 6; I++)
            {
                if (I == 5) return Result.Fail<bool>("Не удалось связаться с IdApi");
                result = HttpApiSender.SendHttpPostRequest<CheckPublicIdRequestModel, CheckPublicIdResponseModel>(IdApiConnectInfo, Request, "/api/id/checkpublicid");
                if (result.IsSuccess) break;
                await Task.Delay(1000);
            }

            // Reached only after a successful send has broken the loop, so Value is the server
            // reply and its Exists flag becomes the result.
            return Result.Ok(result.Value.Exists);
        }


        /// <summary>
        /// Keeps retrying every three seconds with no limit until the server answers, so callers
        /// never see a failure but may wait indefinitely. The device ID comes from UniqueId, and
        /// the same Guid is resent on every attempt.
        /// </summary>
        public static async Task<PublicIdResponseModel> GetPublicId(ConnectionInfoModel IdApiConnectInfo, Guid IdGuid)
        {
            string uniqueID = UniqueId.GetMyUniqueId();

            var Request = new PublicIdRequestModel()
            {
                DeviceId = uniqueID,
                Guid = IdGuid
            };
            Result<PublicIdResponseModel> result = Result.Fail<PublicIdResponseModel>("");

            while (!result.IsSuccess)
            {
                result = HttpApiSender.SendHttpPostRequest<PublicIdRequestModel, PublicIdResponseModel>(IdApiConnectInfo, Request, "/api/id/getpublicid");
                if (!result.IsSuccess)
                {
                    await Task.Delay(TimeSpan.FromSeconds(3));
                }
            }
            return result.Value;
        }

        /// <summary>
        /// Single-attempt variant in which the caller supplies the device ID; a failure is passed
        /// back instead of retried. The method has no await, so it completes synchronously.
        /// </summary>
        public static async Task<Result<PublicIdResponseModel>> GetPublicId(ConnectionInfoModel IdApiConnectInfo, Guid IdGuid, string uniqueID)
        {
            var Request = new PublicIdRequestModel()
            {
                DeviceId = uniqueID,
                Guid = IdGuid
            };
            return HttpApiSender.SendHttpPostRequest<PublicIdRequestModel, PublicIdResponseModel>(IdApiConnectInfo, Request, "/api/id/getpublicid");
        }
    }
}
