/*
 * Declares the client entity classes of the system's tables. Each is an Entity whose column
 * properties read and write through GetValue and SetValue and carry DataMember; Key marks the
 * identity the entity sets track, and Required or Range supply the messages that TryValidateObject
 * joins. EntityBase turns any entity into NAME:value text for the operation log. Properties
 * without DataMember (ParentOrg, OrgLevel, Org, T_OPERATION, Remark and the two images) are filled
 * or computed on the client after a load, and ToString leaves them out.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.DomainServices.Client;
using System.Windows.Media.Imaging;

namespace RIASvc.Web.EntityModel
{
    /// <summary>
    /// Base of the system's entities: the data members are the table's columns.
    /// </summary>
    public abstract class EntityBase : Entity
    {
        /// <summary>
        /// The column values, as the operation log records them: "NAME:value,NAME:value".
        /// </summary>
        public override string ToString()
        {
            // Only properties marked DataMember (inherited ones included) are listed, in the order
            // reflection returns them, so lookups and images never reach the log text. A
            // T_DIRECTION with DIRECTION "N", DIRECTION_NAME "North" and no UPDATE_TIME gives
            // "DIRECTION:N,DIRECTION_NAME:North,UPDATE_TIME:", because Convert.ToString turns null
            // into an empty string.
            return string.Join(",", GetType().GetProperties()
                .Where(p => p.IsDefined(typeof(DataMemberAttribute), true))
                .Select(p => p.Name + ":" + Show(p.GetValue(this, null))).ToArray());
        }

        /// <summary>
        /// Byte arrays are logged as their length, not their contents.
        /// </summary>
        private static string Show(object value)
        {
            var bytes = value as byte[];
            // A 2048-byte seal in SIGNATURE gives "2048 bytes"; any other value, dates and numbers
            // included, goes through Convert.ToString.
            return bytes != null ? bytes.Length + " bytes" : Convert.ToString(value);
        }
    }

    /// <summary>
    /// The key is the code type string itself; CacheSvc builds one list of T_CODE per row of this
    /// table.
    /// </summary>
    public sealed class T_CODE_TYPE : EntityBase
    {
        [Key, DataMember]
        public string CODE_TYPE { get { return GetValue<string>(); } set { SetValue(value); } }
        [DataMember]
        public string CODE_TYPE_NAME { get { return GetValue<string>(); } set { SetValue(value); } }
    }

    /// <summary>
    /// CODE_TYPE links a code to its T_CODE_TYPE row, and CODE_NO is the value other tables store,
    /// which the org load matches against T_ORG.ORG_LEVEL.
    /// </summary>
    public sealed class T_CODE : EntityBase
    {
        [Key, DataMember]
        public int CODE_ID { get { return GetValue<int>(); } set { SetValue(value); } }
        [DataMember, Required(ErrorMessage = "代码类型不能为空")]
        public string CODE_TYPE { get { return GetValue<string>(); } set { SetValue(value); } }
        [DataMember, Required(ErrorMessage = "代码值不能为空")]
        public string CODE_NO { get { return GetValue<string>(); } set { SetValue(value); } }
        [DataMember, Required(ErrorMessage = "代码名称不能为空")]
        public string CODE_NAME { get { return GetValue<string>(); } set { SetValue(value); } }
    }

    /// <summary>
    /// The direction code is both the key and Required, so a new row with no code fails validation
    /// before it can be submitted.
    /// </summary>
    public sealed class T_DIRECTION : EntityBase
    {
        [Key, DataMember, Required(ErrorMessage = "方向代码不能为空")]
        public string DIRECTION { get { return GetValue<string>(); } set { SetValue(value); } }
        [DataMember, Required(ErrorMessage = "方向名称不能为空")]
        public string DIRECTION_NAME { get { return GetValue<string>(); } set { SetValue(value); } }
        [DataMember]
        public DateTime? UPDATE_TIME { get { return GetValue<DateTime?>(); } set { SetValue(value); } }
    }

    /// <summary>
    /// VIO_TYPE, VIO_PRIOR_TYPE and FORCE_TYPE carry the same names as code types in SysCodeType.
    /// </summary>
    public sealed class T_ACTION_CODE : EntityBase
    {
        [Key, DataMember]
        public int VIO_ACTION_ID { get { return GetValue<int>(); } set { SetValue(value); } }
        [DataMember, Required(ErrorMessage = "违法代码不能为空")]
        public string VIO_ACTION_CODE { get { return GetValue<string>(); } set { SetValue(value); } }
        [DataMember, Required(ErrorMessage = "违法行为不能为空")]
        public string VIO_ACTION_NAME { get { return GetValue<string>(); } set { SetValue(value); } }
        [DataMember]
        public string VIO_TYPE { get { return GetValue<string>(); } set { SetValue(value); } }
        [DataMember]
        public string VIO_PRIOR_TYPE { get { return GetValue<string>(); } set { SetValue(value); } }
        [DataMember]
        public string FORCE_TYPE { get { return GetValue<string>(); } set { SetValue(value); } }
    }

    /// <summary>
    /// Log rows are written by the AddOprtLog operation and only read or deleted through ILogSvc.
    /// </summary>
    public sealed class T_LOGGER : EntityBase
    {
        [Key, DataMember]
        public int LOG_ID { get { return GetValue<int>(); } set { SetValue(value); } }
        [DataMember]
        public string USER_ID { get { return GetValue<string>(); } set { SetValue(value); } }
        [DataMember]
        public string OPERATION_NAME { get { return GetValue<string>(); } set { SetValue(value); } }
        [DataMember]
        public string OPERATION_CONTENT { get { return GetValue<string>(); } set { SetValue(value); } }
        /// <summary>
        /// This non-nullable time is the column that LogSvc's time window and newest-first order
        /// use.
        /// </summary>
        [DataMember]
        public DateTime OPERATION_TIME { get { return GetValue<DateTime>(); } set { SetValue(value); } }
        [DataMember]
        public string COMPUTER_NAME { get { return GetValue<string>(); } set { SetValue(value); } }
        [DataMember]
        public string COMPUTER_IP { get { return GetValue<string>(); } set { SetValue(value); } }
    }

    /// <summary>
    /// Orgs form a tree through PARENT_ORG_ID, and the org load resolves that tree into ParentOrg.
    /// </summary>
    public sealed class T_ORG : EntityBase
    {
        [Key, DataMember]
        public int ORG_ID { get { return GetValue<int>(); } set { SetValue(value); } }
        [DataMember, Required(ErrorMessage = "机构代码不能为空")]
        public string ORG_CODE { get { return GetValue<string>(); } set { SetValue(value); } }
        [DataMember, Required(ErrorMessage = "机构名称不能为空")]
        public string ORG_NAME { get { return GetValue<string>(); } set { SetValue(value); } }
        /// <summary>
        /// Null means no parent; such an org keeps a null ParentOrg after the load.
        /// </summary>
        [DataMember]
        public int? PARENT_ORG_ID { get { return GetValue<int?>(); } set { SetValue(value); } }
        [DataMember, Required(ErrorMessage = "请选择上级机构")]
        public string ORG_LEVEL { get { return GetValue<string>(); } set { SetValue(value); } }
        [DataMember]
        public string ORG_TYPE { get { return GetValue<string>(); } set { SetValue(value); } }
        [DataMember]
        public byte[] SIGNATURE { get { return GetValue<byte[]>(); } set { SetValue(value); } }
        [DataMember]
        public byte[] SIGNATURE_NOTIFIER { get { return GetValue<byte[]>(); } set { SetValue(value); } }

        /// <summary>The parent org, filled when orgs load.</summary>
        public T_ORG ParentOrg { get; set; }

        /// <summary>The ORG_LEVEL code of the level, filled when orgs load.</summary>
        public T_CODE OrgLevel { get; set; }

        /// <summary>Not stored: a request for the org tree names here who gets the answer.</summary>
        public string Remark { get; set; }

        /// <summary>The company seal; an empty image when there are no bytes.</summary>
        public BitmapImage Signature { get { return ToImage(SIGNATURE); } }

        /// <summary>The designated person's signature; an empty image when there are no bytes.</summary>
        public BitmapImage Signature_Notifier { get { return ToImage(SIGNATURE_NOTIFIER); } }

        /// <summary>
        /// Each read of Signature or Signature_Notifier builds a new BitmapImage; with null bytes
        /// the image gets no source and shows nothing.
        /// </summary>
        private static BitmapImage ToImage(byte[] bytes)
        {
            var image = new BitmapImage();
            if (bytes != null) image.SetSource(new MemoryStream(bytes));
            return image;
        }
    }

    /// <summary>
    /// USER_ID is both the key and Required, so a user cannot be saved without a sign-in name.
    /// </summary>
    public sealed class T_USER : EntityBase
    {
        [Key, DataMember, Required(ErrorMessage = "用户名不能为空")]
        public string USER_ID { get { return GetValue<string>(); } set { SetValue(value); } }
        [DataMember, Required(ErrorMessage = "姓名不能为空")]
        public string USER_NAME { get { return GetValue<string>(); } set { SetValue(value); } }
        /// <summary>
        /// A user made by CreateUser starts with ORG_ID 0, which is outside 1..int.MaxValue and
        /// fails with the message until an org is chosen; an ORG_ID of 5 passes.
        /// </summary>
        [DataMember, Range(1, int.MaxValue, ErrorMessage = "请选择所属机构")]
        public int ORG_ID { get { return GetValue<int>(); } set { SetValue(value); } }

        /// <summary>The user's org, filled when users load.</summary>
        public T_ORG Org { get; set; }
    }

    /// <summary>
    /// Roles group operations through T_ASSO_ROLE_OPER, and users get roles through
    /// T_ASSO_USER_ROLE.
    /// </summary>
    public sealed class T_ROLE : EntityBase
    {
        [Key, DataMember]
        public int ROLE_ID { get { return GetValue<int>(); } set { SetValue(value); } }
        [DataMember, Required(ErrorMessage = "角色名称不能为空")]
        public string ROLE_NAME { get { return GetValue<string>(); } set { SetValue(value); } }
        [DataMember]
        public string REMARK { get { return GetValue<string>(); } set { SetValue(value); } }
    }

    /// <summary>
    /// Per OprtCode, a menu's code is the first two characters of its operations' codes; operation
    /// "0908" falls under menu "09".
    /// </summary>
    public sealed class T_MENU : EntityBase
    {
        [Key, DataMember]
        public string MENU_CODE { get { return GetValue<string>(); } set { SetValue(value); } }
        [DataMember]
        public string MENU_NAME { get { return GetValue<string>(); } set { SetValue(value); } }
    }

    /// <summary>
    /// OPERATION_CODE holds the values of the OprtCode constants.
    /// </summary>
    public sealed class T_OPERATION : EntityBase
    {
        [Key, DataMember]
        public int OPERATION_ID { get { return GetValue<int>(); } set { SetValue(value); } }
        [DataMember]
        public string OPERATION_CODE { get { return GetValue<string>(); } set { SetValue(value); } }
        [DataMember]
        public string OPERATION_NAME { get { return GetValue<string>(); } set { SetValue(value); } }

        /// <summary>The data-right codes (DATA_RIGHT_TYPE) the operation supports, comma-separated.</summary>
        [DataMember]
        public string SUPPORT_RIGHTS { get { return GetValue<string>(); } set { SetValue(value); } }
    }

    /// <summary>
    /// The two-part key allows one row per role and operation; DATA_ACCESS_TYPE is the data right
    /// granted with it.
    /// </summary>
    public sealed class T_ASSO_ROLE_OPER : EntityBase
    {
        [Key, DataMember]
        public int ROLE_ID { get { return GetValue<int>(); } set { SetValue(value); } }
        [Key, DataMember]
        public int OPERATION_ID { get { return GetValue<int>(); } set { SetValue(value); } }
        [DataMember]
        public string DATA_ACCESS_TYPE { get { return GetValue<string>(); } set { SetValue(value); } }

        /// <summary>The operation of the right, filled when rights load.</summary>
        public T_OPERATION T_OPERATION { get; set; }
    }

    /// <summary>
    /// The two-part key allows one row per user and role, and OprtUserRole replaces a user's set of
    /// these rows as a whole.
    /// </summary>
    public sealed class T_ASSO_USER_ROLE : EntityBase
    {
        [Key, DataMember]
        public string USER_ID { get { return GetValue<string>(); } set { SetValue(value); } }
        [Key, DataMember]
        public int ROLE_ID { get { return GetValue<int>(); } set { SetValue(value); } }
    }
}
