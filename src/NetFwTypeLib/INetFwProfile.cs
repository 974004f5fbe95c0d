// Stand-in for the firewall profile interface of the Windows firewall library (NetFwTypeLib), which
// INetFwPolicy.CurrentProfile returns. The program creates no firewall object and reads no profile,
// so it has no members here.
namespace NetFwTypeLib {
    public interface INetFwProfile {
    }
}
