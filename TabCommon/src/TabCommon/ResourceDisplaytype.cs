/*
 * Display types for a resource, numbered from Generic at zero through Ndscontainer at eleven.
 */
namespace TabCommon {

    public enum ResourceDisplaytype {
        Generic,
        Domain,
        Server,
        Share,
        File,
        Group,
        Network,
        Root,
        Shareadmin,
        Directory,
        Tree,
        Ndscontainer
    }
}
