namespace CommonSL
{
    /// <summary>
    /// Operation codes (T_OPERATION.OPERATION_CODE) that the screens' rights are checked against;
    /// the first two characters are the menu's code.
    /// </summary>
    public static class OprtCode
    {
        public static class SystemMgr
        {
            public const string CodeMgr = "0901";
            public const string DirectionQuery = "0902";
            public const string DirectionMgr = "0903";
            public const string ActionCodeMgr = "0904";
            public const string LogQuery = "0905";
            public const string LogMgr = "0906";
            public const string LogExport = "0907";
            public const string RoleMgr = "0908";
            public const string RoleRightSet = "0909";
            public const string OrgMgr = "0910";
            public const string UserMgr = "0911";
            public const string UserRoleSet = "0912";
        }
    }

    /// <summary>
    /// Code types (T_CODE.CODE_TYPE) of the system's code lists.
    /// </summary>
    public static class SysCodeType
    {
        public const string VIO_TYPE = "VIO_TYPE";
        public const string VIO_PRIOR_TYPE = "VIO_PRIOR_TYPE";
        public const string FORCE_TYPE = "FORCE_TYPE";
        public const string DATA_RIGHT_TYPE = "DATA_RIGHT_TYPE";
        public const string ORG_LEVEL = "ORG_LEVEL";
        public const string ORG_TYPE = "ORG_TYPE";
    }

    /// <summary>
    /// The signed-in user.
    /// </summary>
    public class UserParam
    {
        public static UserParam UserCurrent { get; set; }

        public string UserId { get; set; }

        /// <summary>The org the user belongs to.</summary>
        public int OrgId { get; set; }
    }
}
