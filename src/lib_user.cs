using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using System.Management;

namespace MeldaVia
{
    public class ConnectToUserInfo
    {
        public string Srv = "";
        public string Dom = "";
        public string Usr = "";
        public string Pwd = "";
        public bool AD = false;
        public bool IsRemote = false;
        public bool IsServerCore = false;
    }

    public static class CtxHost
    {
        public static PrincipalContext GetPrincipalContext(ConnectToUserInfo ctui)
        {
            PrincipalContext ret;
            // A null ctui gives a local machine context. The domain name is passed only when it is
            // set, and null lets the current domain be used.
            ret = new PrincipalContext(ContextType.Machine);
            if (ctui != null)
            {
                ret.Dispose();
                ret = new PrincipalContext(ctui.AD ? ContextType.Domain : ContextType.Machine,
                    String.IsNullOrEmpty(ctui.Dom) ? null : ctui.Dom);
            }
            return ret;
        }
    }

    public class AD
    {
        public List<StateResultObject> SRO;

        public AD()
        {
            SRO = new List<StateResultObject>();
        }

        public StateResultObject ItServerInActiveDirectory(ConnectToUserInfo ctui = null)
        {
            StateResultObject SRO = new StateResultObject();
            SRO.ItemDescription = SysAppInfo.GetMethodName();
            SRO.State = StateResultConst.NotExists;

            string msg = " local ";
            if (ctui != null)
            {
                msg = "Server [" + ctui.Dom + @"\" + ctui.Srv + "] not in ActiveDirectory.";
            }
            SRO.Message = msg;

            try
            {
                PrincipalContext pc = CtxHost.GetPrincipalContext(ctui);
                // With no connection info the check always uses the current domain instead of the
                // machine context.
                if (ctui == null) { pc.Dispose(); pc = new PrincipalContext(ContextType.Domain); }
                using (PrincipalContext ctx = pc)
                {
                    // UserPrincipal.Current throws when it cannot resolve the current user in a
                    // domain. The catch treats that as the server not being in Active Directory,
                    // so State stays NotExists, as it does for a machine context.
                    UserPrincipal user = UserPrincipal.Current;
                    string cuser = user.Name + " (" + user.DisplayName + ") " + user.Guid.ToString();

                    if (ctx.ContextType == ContextType.Domain)
                    {
                        SRO.State = StateResultConst.Exists;
                        SRO.Message = msg + " Current user info: " + cuser;
                    }
                }
            }
            catch (Exception e)
            {
                SRO.Message = "Error in module AD for " + msg + ". Error: " + e.ToString();
                SRO.Result = e;
                SRO.TypeResult = e.GetType();
            }
           
            // Each call's result is also appended to this instance's history list.
            this.SRO.Add(SRO);
            return SRO;
        }
    }
}
