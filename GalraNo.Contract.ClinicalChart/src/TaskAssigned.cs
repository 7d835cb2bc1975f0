namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// The codes of a task's assignment as stored in user_todo_list.task_assgn.
    /// </summary>
    public static class TaskAssigned
    {
        /// <summary>
        /// The task was assigned and accepted.
        /// </summary>
        public const char Assigned = 'A';

        /// <summary>
        /// The task is assigned to a single user.
        /// </summary>
        public const char Yes = 'Y';

        /// <summary>
        /// The task is assigned to a group or to several users.
        /// </summary>
        public const char Group = 'G';
    }
}
