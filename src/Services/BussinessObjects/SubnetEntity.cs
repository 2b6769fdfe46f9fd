/*
 * Read-only snapshot of one subnet: its name, an enabled flag, its address list and four traffic
 * figures, all fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obritix.MAXState.Services.BussinessObjects
{
    /// <summary>
    /// Object which represents data for a Subnet entity
    /// </summary>
    public class SubnetEntity : ServiceEntity
    {
        private string _name;
        private bool _enabled;
        private List<SubnetAddress> _addressList;
        private double _internalTraffic;
        private double _outgoingTraffic;
        private double _externalTraffic;
        private double _totalTraffic;

        public string Name { get { return _name; } }
        public bool Enabled { get { return _enabled; } }
        /// <summary>
        /// Returns a fresh array on every call, so callers cannot change the entity's own list
        /// through it.
        /// </summary>
        public SubnetAddress[] AddressList { get { return _addressList.ToArray(); } }
        public double InternalTraffic { get { return _internalTraffic; } }
        public double OutgoingTraffic { get { return _outgoingTraffic; } }
        public double ExternalTraffic { get { return _externalTraffic; } }
        public double TotalTraffic { get { return _totalTraffic; } }

        /// <summary>
        /// The traffic arguments come in the order internal, external, outgoing, total, which
        /// differs from the field order, so callers must follow this signature.
        /// </summary>
        public SubnetEntity(string name, bool enabled, IEnumerable<SubnetAddress> addressList,
                            double internalTraffic, double externalTraffic, double outgoingTraffic, double totalTraffic)
        {
            _name = name;
            _enabled = enabled;
            // The sequence is copied into a private list, so later changes to the caller's
            // collection do not reach this entity. A null sequence throws ArgumentNullException.
            _addressList = new List<SubnetAddress>(addressList);
            _internalTraffic = internalTraffic;
            _externalTraffic = externalTraffic;
            _outgoingTraffic = outgoingTraffic;
            _totalTraffic = totalTraffic;
        }

        public override string ToString()
        {
            // Only the name is rendered as the entity's text.
            return _name;
        }
    }
}
