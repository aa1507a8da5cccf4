/*
 * Declares three enumerations naming data manager outcomes: signed return codes, backup results
 * and restore scenarios, with no behavior.
 */
namespace BrilaLix.NewDataManager
{
    public enum DataManagerReturnCodes
    {
        /// <summary>
        /// Success is zero and each failure is a distinct negative number, so a sign check
        /// separates them.
        /// </summary>
        SUCCESS = 0,
        FAILURE = -1,
        WRONG_PATH_CHOSEN = -2,
        EXCEPTION_IN_RESTORE = -3,
        ERROR_IN_CREATING_USERINFO_FILE_WHILE_BACKUP = -4,
        ERROR_IN_MOVING_EXISTING_DATA_TO_TEMP = -5,
        BACKUP_INFO_FILE_NOT_EXIST = -6,
        ERROR_IN_CHANGING_CONFIGURATION_FILES = -7,
        INVALID_OEM = -8,
        ERROR_IN_CREATING_BACKUP_INVALID_PATH_SELECTED = -9,
        INSUFFICIENT_DISK_SPACE = -10
    }

    /// <summary>
    /// Values are implicit, numbered from zero in declaration order, so reordering changes them.
    /// </summary>
    public enum BackupStatus
    {
        Success,
        Failure,
        Cancel
    }

    public enum RestoreFailureScenario
    {
        CorrectPath,
        WrongPath,
        SomeException,
        RestorePossible
    }

}
