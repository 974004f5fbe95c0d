// Stand-in for the rest of the PI SDK client library (a data historian's client; the interfaces the
// program was built with are in this folder): no historian server is reached here. Servers can be
// named, added and opened, but a server has no points, so a tag look-up fails and the program reports
// the location as having no sensor. Only what the program calls.
namespace PISDK
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// The SDK's root object; each one starts with no known servers.
    /// </summary>
    public class PISDK
    {
        public Servers Servers { get; } = new Servers();
    }

    public class Servers
    {
        private readonly List<Server> servers = new List<Server>();

        /// <summary>
        /// The first server added, or null when none is known.
        /// </summary>
        public Server DefaultServer
        {
            get { return servers.Count > 0 ? servers[0] : null; }
        }

        /// <summary>
        /// Throws when no server has that name.
        /// </summary>
        public Server this[string name]
        {
            get
            {
                foreach (Server server in servers)
                {
                    if (string.Equals(server.Name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return server;
                    }
                }
                throw new KeyNotFoundException("Unknown PI server: " + name);
            }
        }

        public Server Add(string name, string connectionString, string serverType, bool makeDefault)
        {
            Server server = new Server(name);
            if (makeDefault)
            {
                servers.Insert(0, server);
            }
            else
            {
                servers.Add(server);
            }
            return server;
        }
    }

    public class Server
    {
        internal Server(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string DefaultUser { get; set; }

        public bool Connected { get; private set; }

        public PIPoints PIPoints { get; } = new PIPoints();

        public void Open(string connectionString)
        {
            Connected = true;
        }

        /// <summary>
        /// Finds no points.
        /// </summary>
        public void GetPoints(string whereClause, PISDKCommon.PIAsynchStatus asynchStatus)
        {
        }
    }

    /// <summary>
    /// A server's points: always none.
    /// </summary>
    public class PIPoints
    {
        /// <summary>
        /// Throws, as for a tag the server does not have.
        /// </summary>
        public PIPoint this[string name]
        {
            get { throw new KeyNotFoundException("No PI point: " + name); }
        }

        public bool PointLoaded(string name, out PIPoint point)
        {
            point = null;
            return false;
        }

        /// <summary>
        /// Creates no point and returns null.
        /// </summary>
        public PIPoint Add(string name, string pointClass, PointTypeConstants pointType, PISDKCommon.NamedValues attributes)
        {
            return null;
        }
    }

    public enum PointTypeConstants
    {
        pttypFloat32 = 12,
    }

    public interface _PIData
    {
        PIValues RecordedValues(object StartTime, object EndTime, BoundaryTypeConstants BoundaryType, string filterExp, FilteredViewConstants ShowFiltered, PISDKCommon.PIAsynchStatus asynchStatus);

        void UpdateValue(PIValue NewValue, object TimeStamp, DataMergeConstants MergeType, PISDKCommon.PIAsynchStatus asynchStatus);
    }

    public interface PIData : _PIData
    {
    }

    public interface PIValues : IEnumerable
    {
        bool ReadOnly { get; set; }

        PIValue Add(object TimeStamp, object Value, object ValueAttributes);
    }

    public interface PIValue
    {
        object Value { get; }

        PITime TimeStamp { get; }
    }

    public interface PITime
    {
        DateTime LocalDate { get; }
    }
}

namespace PISDKCommon
{
    public interface NamedValues
    {
    }

    public interface PIAsynchStatus
    {
    }
}
