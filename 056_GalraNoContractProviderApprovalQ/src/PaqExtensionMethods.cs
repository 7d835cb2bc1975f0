/*
 * Encodes item kinds and sign-off statuses as the single characters that QueueItem decodes from
 * queue data.
 */
using System;

namespace GalraNo.Contract.ProviderApprovalQueue
{
    public static class PaqExtensionMethods
    {
        /// <summary>
        /// Acts as the inverse of QueueItem.ToItemType. Only Document, IcsImage, Image and
        /// LabResult encode, along with aliases sharing their values (for example, ItemType.Lab
        /// gives 'L'). Any other kind throws ArgumentException.
        /// </summary>
        public static char ToChar(this ItemType itemType)
        {
            switch (itemType)
            {
                case ItemType.Document:
                    return 'D';
                case ItemType.IcsImage:
                    return 'S';
                case ItemType.Image:
                    return 'I';
                case ItemType.LabResult:
                    return 'L';
                default:
                    throw new ArgumentException("Unexpected item type '" + itemType + "'");
            }
        }

        /// <summary>
        /// Reassigned encodes as 'P', leaving 'R' for Rejected alone.
        /// </summary>
        public static char ToChar(this SignoffStatus signoffStatus)
        {
            switch (signoffStatus)
            {
                case SignoffStatus.Accepted:
                    return 'A';
                case SignoffStatus.Rejected:
                    return 'R';
                case SignoffStatus.Reassigned:
                    return 'P';
                default:
                    throw new ArgumentException("Unexpected sign off status '" + signoffStatus + "'");
            }
        }
    }
}
