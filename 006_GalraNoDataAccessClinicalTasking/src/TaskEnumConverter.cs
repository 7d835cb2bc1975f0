/*
 * Converts between the integer and single-character codes stored for tasks and the contract enums,
 * in both directions, with stateless static methods. Readers map an unknown code to a neutral
 * value (Normal or None). Writers map an unknown enum to 2 or a space, so a read-then-write round
 * trip can replace an unrecognized stored code. Assignment and response codes both use 'A' for
 * accepted, but a rejected response is coded differently for user and group responses.
 */
using GalraNo.Contract.ClinicalTasking;

namespace GalraNo.DataAccess.ClinicalTasking
{
    public static class TaskEnumConverter
    {
        private const int PriorityHigh = 1;
        private const int PriorityNormal = 2;
        private const int PriorityLow = 3;

        private const char PatientDocument = 'D';
        private const char PatientImage = 'I';
        private const char PatientIcsImage = 'S';
        private const char PatientTemplate = 'T';
        private const char PatientRefillRequest = 'R';
        private const char PatientUnmatchedRequest = 'U';

        public const char AssignAccepted = 'A';
        public const char AssignSingleUser = 'Y';
        public const char AssignGroup = 'G';

        private const char ResponseAccepted = 'A';
        private const char ResponseRejected = 'X';
        private const char ResponseUserRejected = 'D';    //delegate rejected

        //convert boolean to the individual indicator codes
        public static char ToIndicator(bool value)
        {
            return value ? 'Y' : 'N';
        }

        //convert boolean to the individual indicator codes
        public static char ToChar(bool value)
        {
            return value ? '1' : '0';
        }

        //is the indicator char set indicate true
        public static bool ToBool(string value)
        {
            // Null is false. Only "1", "Y" or "y" are true, so "N", "0", "" and "yes" are all
            // false. ToIndicator's 'Y' and this ToChar's '1' both read back as true.
            if (value == null) return false;
            return value == "1" || value.ToUpper() == "Y";
        }

        /// <summary>
        /// Only 1 and 3 are recognized; 2 and any other value, such as 0 or 7, become Normal.
        /// </summary>
        public static TaskPriority ToPriority(int priority)
        {
            switch (priority)
            {
                case PriorityHigh:
                    return TaskPriority.High;
                case PriorityLow:
                    return TaskPriority.Low;
                default:
                    return TaskPriority.Normal;
            }
        }

        /// <summary>
        /// Normal and any other value give 2, so a stored 7 read by ToPriority and written back
        /// here becomes 2.
        /// </summary>
        public static int ToInt(TaskPriority priority)
        {
            switch (priority)
            {
                case TaskPriority.High:
                    return PriorityHigh;
                case TaskPriority.Low:
                    return PriorityLow;
                default:
                    return PriorityNormal;
            }
        }

        /// <summary>
        /// Matching is case-sensitive: 'd' maps to None, as does any unlisted character.
        /// </summary>
        public static PatientItemType ToItemType(char itemType)
        {
            switch (itemType)
            {
                case PatientDocument:
                    return PatientItemType.Document;
                case PatientImage:
                    return PatientItemType.Image;
                case PatientIcsImage:
                    return PatientItemType.InClinicImage;
                case PatientTemplate:
                    return PatientItemType.Template;
                case PatientRefillRequest:
                    return PatientItemType.RefillRequest;
                case PatientUnmatchedRequest:
                    return PatientItemType.UnmatchedRefillRequest;
                default:
                    return PatientItemType.None;
            }
        }

        /// <summary>
        /// None and any unlisted value give a space, which ToItemType reads back as None.
        /// </summary>
        public static char ToChar(PatientItemType itemType)
        {
            switch (itemType)
            {
                case PatientItemType.Document:
                    return PatientDocument;
                case PatientItemType.Image:
                    return PatientImage;
                case PatientItemType.InClinicImage:
                    return PatientIcsImage;
                case PatientItemType.Template:
                    return PatientTemplate;
                case PatientItemType.RefillRequest:
                    return PatientRefillRequest;
                case PatientItemType.UnmatchedRefillRequest:
                    return PatientUnmatchedRequest;
                default:
                    return ' ';
            }
        }

        //assigned to mean another user/group has the task and not the "owner"
        public static bool IsAssigned(char taskAssign)
        {
            // True only for 'A', 'Y' and 'G'; any other character, such as a space, gives false.
            return taskAssign == AssignAccepted || taskAssign == AssignSingleUser || taskAssign == AssignGroup;
        }

        public static TaskStatus ToStatus(char status, bool isRejected, bool isCompleted)
        {
            // The flags are checked before the code, and rejection before completion. Status 'A'
            // with only isCompleted true gives Completed; with both flags true it gives Rejected.
            if (isRejected) return TaskStatus.Rejected;
            if (isCompleted) return TaskStatus.Completed;

            switch (status)
            {
                case AssignAccepted:
                    return TaskStatus.Accepted;
                case AssignGroup:
                case AssignSingleUser:
                    return TaskStatus.Assigned; //not accepted yet
                default:
                    return TaskStatus.None;
            }
        }

        public static TaskResponse ToResponse(char response, bool isUserResponse)
        {
            // 'A' means accepted either way. Rejection is 'X' when isUserResponse is false and 'D'
            // when it is true, so 'D' on a non-user response gives None.
            if (response == ResponseAccepted) return TaskResponse.Accepted;
            if (!isUserResponse && response == ResponseRejected) return TaskResponse.Rejected;
            if (isUserResponse && response == ResponseUserRejected) return TaskResponse.Rejected;
            return TaskResponse.None;
        }

        public static char ToChar(TaskResponse response, bool isUserResponse)
        {
            switch (response)
            {
                case TaskResponse.Accepted:
                    return 'A';
                case TaskResponse.Rejected:
                    // Writes the same characters ToResponse expects, so reading the result back
                    // with the same isUserResponse gives Rejected.
                    return isUserResponse ? 'D' : 'X';
                default:
                    return ' ';
            }
        }
    }
}
