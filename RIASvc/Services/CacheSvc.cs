using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.DomainServices.Client;
using CommonSL;
using RIASvc.Web;
using RIASvc.Web.EntityModel;

namespace RIASvc.Services
{
    /// <summary>
    /// The lists the screens share, loaded once after sign-in: code types, the codes of each code
    /// type, and the orgs.
    /// </summary>
    public class CacheSvc
    {
        public static List<T_CODE_TYPE> LstCodeType2 { get; private set; }

        /// <summary>The codes of each code type (SysCodeType), ordered by CODE_NO.</summary>
        public static Dictionary<string, List<T_CODE>> LstSysCode { get; private set; }

        public static List<T_ORG> LstOrg { get; private set; }

        /// <summary>Loads the code types, the codes and the orgs.</summary>
        public static void LoadCache()
        {
            var context = new RIAContext();
            context.Load(context.GetQuery<T_CODE_TYPE>().OrderBy(t => t.CODE_TYPE), op =>
            {
                if (!op.HasError) LstCodeType2 = op.Entities.ToList();
            }, null);
            context.Load(context.GetQuery<T_CODE>().OrderBy(c => c.CODE_NO), op =>
            {
                if (op.HasError) return;
                var codes = new Dictionary<string, List<T_CODE>>();
                foreach (var type in LstCodeType2)
                    codes[type.CODE_TYPE] = op.Entities.Where(c => c.CODE_TYPE == type.CODE_TYPE).ToList();
                LstSysCode = codes;
            }, null);
            SetLstOrg();
        }

        /// <summary>Loads the orgs again, after they were changed.</summary>
        public static void SetLstOrg()
        {
            var context = new RIAContext();
            context.Load(context.GetQuery<T_ORG>().OrderBy(o => o.ORG_CODE), op =>
            {
                if (!op.HasError) LstOrg = op.Entities.ToList();
            }, null);
        }
    }

    public class SysInitSvc
    {
        /// <summary>The signed-in user's org and every org below it.</summary>
        public static List<T_ORG> GetSelfAndSonOrg()
        {
            var orgs = CacheSvc.LstOrg.Where(o => o.ORG_ID == UserParam.UserCurrent.OrgId).ToList();
            for (int i = 0; i < orgs.Count; i++)
                orgs.AddRange(CacheSvc.LstOrg.Where(o => o.PARENT_ORG_ID == orgs[i].ORG_ID && !orgs.Contains(o)).ToList());
            return orgs;
        }
    }

    /// <summary>
    /// Asks the server's sequence for the next ID of a new record.
    /// </summary>
    public class SequenceSvc
    {
        private readonly RIAContext _context = new RIAContext();

        public event System.Action<InvokeOperation<int>> GetSeqComplete;

        public void GetSeq()
        {
            _context.GetSeq(op =>
            {
                if (GetSeqComplete != null) GetSeqComplete(op);
            }, null);
        }
    }
}
