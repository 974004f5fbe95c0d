/*
 * Actions a firewall rule applies to matching traffic, read and set through INetFwRule.Action;
 * TypeIdentifier matches this embedded enum to the library type.
 */
namespace NetFwTypeLib {
    using System.Runtime.InteropServices;
    
    
    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_ACTION_")]
    public enum NET_FW_ACTION_ {
        NET_FW_ACTION_BLOCK = 0,
        NET_FW_ACTION_ALLOW = 1,
        NET_FW_ACTION_MAX = 2,
    }
}
