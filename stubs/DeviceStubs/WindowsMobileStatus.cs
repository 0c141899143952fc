// Stand-in for Microsoft.WindowsMobile.Status, the phone's connection state notifications. This
// machine's network interfaces that are up, loopback aside, stand for WLAN connections; there is no
// desktop (ActiveSync) or cellular link here. A test may set a count, which raises Changed on every
// SystemState watching that property.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace Microsoft.WindowsMobile.Status
{
    public enum SystemProperty
    {
        ConnectionsCellularCount,
        ConnectionsDesktopCount,
        ConnectionsNetworkCount
    }

    public delegate void ChangeEventHandler(object sender, ChangeEventArgs args);

    public class ChangeEventArgs : EventArgs
    {
    }

    public class SystemState
    {
        private static readonly Dictionary<SystemProperty, int> s_setCounts = new Dictionary<SystemProperty, int>();
        private static readonly List<SystemState> s_watchers = new List<SystemState>();
        private readonly SystemProperty _property;

        public SystemState(SystemProperty property)
        {
            _property = property;
            lock (s_watchers)
            {
                s_watchers.Add(this);
            }
        }

        public event ChangeEventHandler Changed;

        /// <summary>
        /// Unlike the real SystemState, whose count properties only read the phone's state, this
        /// stub adds setters, and once a count is set every later read returns it instead of the
        /// live value.
        /// </summary>
        public static int ConnectionsNetworkCount
        {
            get { return GetCount(SystemProperty.ConnectionsNetworkCount); }
            set { SetCount(SystemProperty.ConnectionsNetworkCount, value); }
        }

        public static int ConnectionsDesktopCount
        {
            get { return GetCount(SystemProperty.ConnectionsDesktopCount); }
            set { SetCount(SystemProperty.ConnectionsDesktopCount, value); }
        }

        public static int ConnectionsCellularCount
        {
            get { return GetCount(SystemProperty.ConnectionsCellularCount); }
            set { SetCount(SystemProperty.ConnectionsCellularCount, value); }
        }

        private static int GetCount(SystemProperty property)
        {
            lock (s_setCounts)
            {
                int count;
                if (s_setCounts.TryGetValue(property, out count))
                {
                    return count;
                }
            }
            if (property != SystemProperty.ConnectionsNetworkCount)
            {
                return 0;
            }
            return NetworkInterface.GetAllNetworkInterfaces().Count(n =>
                n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }

        private static void SetCount(SystemProperty property, int count)
        {
            SystemState[] watchers;
            lock (s_setCounts)
            {
                s_setCounts[property] = count;
            }
            lock (s_watchers)
            {
                watchers = s_watchers.Where(w => w._property == property).ToArray();
            }
            foreach (SystemState watcher in watchers)
            {
                ChangeEventHandler handler = watcher.Changed;
                if (handler != null)
                {
                    handler(watcher, new ChangeEventArgs());
                }
            }
        }
    }
}
