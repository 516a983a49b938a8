/*
 * Data model for moving clipboard content in pieces. A ClipboardBag holds the bytes for one Format
 * and ObjectType as ordered ClipboardPacks. ClipboardInfo describes a transaction as
 * ClipboardBagInfo entries, each with ClipboardPackInfo entries, and the Sent flags on those infos
 * track what has gone out. ClipboardBagInfo.GetNotSent reads those flags to find the packs still
 * to send. ClipboardPack equality rests only on PackGuid, so hash-based collections treat two
 * packs with the same PackGuid as one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Snitch.Core.NClipboard
{
    /// <summary>
    /// Используется и для отправки и для принятия из буфера обмена
    /// </summary>
    [Serializable]
    public class ClipboardBag
    {
        /// <summary>
        /// Both constructors start with an empty pack list and EndTransaction false; this one also
        /// sets the bag's format, object type and id.
        /// </summary>
        public ClipboardBag(string format, string objectType, Guid bagGuid)
        {
            Format = format;
            ObjectType = objectType;
            BagGuid = bagGuid;
            EndTransaction = false;
            ClipboardPackList = new List<ClipboardPack>();
        }

        public ClipboardBag()
        {
            ClipboardPackList = new List<ClipboardPack>();
            EndTransaction = false;
        }

        public List<ClipboardPack> ClipboardPackList { get; set; }
        public string Format { get; set; }
        public string ObjectType { get; set; }
        public Guid BagGuid { get; set; }
        public bool EndTransaction { get; set; }
    }

    /// <summary>
    /// Описывает транзакцию буфера обмена
    /// </summary>
    [Serializable]
    public class ClipboardInfo
    {
        public ClipboardInfo() { }
        public ClipboardInfo(Guid transactionGuid)
        {
            TransactionGuid = transactionGuid;
        }

        public ClipboardBagInfo[] ClipboardInfos { get; set; }
        public Guid TransactionGuid { get; set; }

        public ulong InitiatorID { get; set; }
    }

    /// <summary>
    /// Описывает некую часть ClipboardBag, хранит информацию о некой объектной способности
    /// </summary>
    [Serializable]
    public class ClipboardBagInfo
    {
        public ClipboardBagInfo() { }
        public ClipboardPackInfo[] ClipboardPackInfos { get; set; }
        public string Format { get; set; }
        public string ObjectType { get; set; }
        public Guid BagGuid { get; set; }
        public bool Sent { get; set; }

        /// <summary>
        /// Returns the pack infos whose Sent is still false, in array order; the bag's
        /// ClipboardPackInfos must be set, since a null array makes the foreach throw.
        /// </summary>
        public static ClipboardPackInfo[] GetNotSent(ClipboardBagInfo Bag)
        {
            var result = new List<ClipboardPackInfo>();
            foreach (var item in Bag.ClipboardPackInfos)
            {
                if (!item.Sent)
                {
                    result.Add(item);
                }
            }
            return result.ToArray();
        }
    }

    /// <summary>
    /// Описывает отправляемые пакеты ClipboardPack в транзакции
    /// </summary>
    [Serializable]
    public class ClipboardPackInfo
    {
        public ClipboardPackInfo()
        {
            Sent = false;
        }
        public Guid PackGuid { get; set; }
        public int Order { get; set; }
        public bool Sent { get; set; }
    }

    /// <summary>
    /// То в чем летят байты
    /// </summary>
    [Serializable]
    public class ClipboardPack
    {
        public ClipboardPack()
        { }
        public ClipboardPack(byte[] buffer, Guid BagGuid, Guid packGuid, int order)
        {
            Buffer = buffer;
            this.BagGuid = BagGuid;
            PackGuid = packGuid;
            Order = order;
        }

        public byte[] Buffer { get; set; }
        public Guid PackGuid { get; set; }
        public Guid BagGuid { get; set; }
        public int Order { get; set; }
        /// <summary>
        /// Two packs count as equal when they are the same object or share PackGuid; Buffer,
        /// BagGuid and Order are not compared.
        /// </summary>
        public bool Equals(ClipboardPack other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (Object.Equals(PackGuid, other.PackGuid))
                return true;
            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requires the exact same runtime type, so a subclass instance never equals a
            // ClipboardPack.
            if (obj.GetType() != this.GetType())
                return false;

            return Equals((ClipboardPack)obj);
        }
        public override int GetHashCode()
        {
            // Hashes PackGuid alone, matching Equals, so equal packs land in the same hash bucket.
            return PackGuid.GetHashCode();
        }
    }
}
