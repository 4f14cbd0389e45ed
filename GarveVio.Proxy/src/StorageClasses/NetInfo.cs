/*
 * Holds one node's network status fields plus sixteen AT parameter entries in a single list. The
 * two-argument constructor first builds that list through the parameterless one, then writes 0 to
 * the node's page register and sends a NetInfoQuery with a NetInfoResponse that is given this
 * instance. After construction the properties and ToString read only the cached fields and make no
 * further transport calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GarveVio.Proxy.DataFieldTypes;
using GarveVio.Proxy.Messages;
using GarveVio.Proxy.Transport;
using ProtocolHelper.DataFieldTypes;

namespace GarveVio.Proxy.StorageClasses
{
    public class NetInfo
    {
        /// <summary>
        /// Holds the fixed fields first and then the AT parameters, 10 + 16 = 26 entries in all.
        /// </summary>
        private readonly List<IDataField> _data;
        #region Constructor Definition
        /// <summary>
        /// Create a new NetInfo object using the provided transport to communicate with the required network node
        /// </summary>
        /// <param name="getCurrentTransport"></param>
        /// <param name="nodeAddress"></param>
        public NetInfo(Func<WirelessNetworkTransport> getCurrentTransport, ushort nodeAddress):this()
        {
            //set the selected node to NET mode and refresh the register
            getCurrentTransport.Invoke().WriteSingleRegister((byte)nodeAddress, (ushort)GlobalRegister.Page, 0, 3, 500);
            //actually extract the data...
            var qry = new NetInfoQuery(nodeAddress);
            // The node address is cast to byte for the page write but passed whole to
            // NetInfoQuery.
            var rsp = new NetInfoResponse(this);
            getCurrentTransport.Invoke().SendAndReceive(qry, rsp, 3, 2000);
        }

        #endregion

        #region Field Definitions
        readonly UInt16DataField _activityStatus = new UInt16DataField(true);
        readonly UInt16DataField _networkId = new UInt16DataField(true);
        readonly ExtendedAddressField _superNodeId = new ExtendedAddressField(0);
        readonly ExtendedAddressField _nodeId = new ExtendedAddressField(0);
        readonly UInt16DataField _nodeCount = new UInt16DataField(true);
        readonly UInt16DataField _fixes = new UInt16DataField(true);
        readonly UInt16DataField _rxCount = new UInt16DataField(true);
        readonly UInt16DataField _txCount = new UInt16DataField(true);
        readonly ByteDataField _status = new ByteDataField();
        readonly ByteDataField _frameId = new ByteDataField();
        /// <summary>
        /// Each entry here is also appended to _data, so DataList ends with these parameters in the
        /// same order.
        /// </summary>
        private readonly List<ATParameterField> _atParameters = new List<ATParameterField>();

        /// <summary>
        /// Sets how many AT parameter entries the constructor creates.
        /// </summary>
        public const uint AtParameterCount = 16;
        #endregion

        public NetInfo()
        {
            
            _data = new List<IDataField>
            {
                _activityStatus,
                _networkId,
                _superNodeId,
                _nodeId,
                _nodeCount,
                _fixes,
                _rxCount,
                _txCount,
                _status,
                _frameId
            };
            // The int counter is compared with the uint constant, which widens both sides to long;
            // the loop runs 16 times.
            for (var i = 0; i < AtParameterCount; i++)
            {
                _atParameters.Add(new ATParameterField());
            }
            _data.AddRange(_atParameters);
        }

        public IEnumerable<IDataField> DataList
        {
            get { return _data; }
        }

        public ushort ActivityStatus
        {
            get { return _activityStatus.Value; }
        }
        
        public ushort NetworkId
        {
            get { return _networkId.Value;  }
        }
        
        public UInt64 SuperId
        {
            get { return _superNodeId.Value; }
        }
        
        public UInt64 NodeId
        {
            get { return _nodeId.Value; }
        }
        
        public ushort NodeCount
        {
            get { return _nodeCount.Value; }
        }

        public ushort Fixes
        {
            get { return _fixes.Value; }
        }

        /// <summary>
        /// Linear search using exact, case-sensitive string equality; it returns the first match,
        /// or FirstOrDefault's default when no name matches.
        /// </summary>
        public ATParameterField GetParameterByName(string name)
        {
            return _atParameters.FirstOrDefault(param => param.Name.Equals(name));
        }

        /// <summary>
        /// Built from cached values only; NetworkId is not printed, and each AT parameter adds its
        /// own ToString text in list order.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Activity:   {0}\n", ActivityStatus);
            sb.AppendFormat("SuperId:    {0}\n", SuperId);
            sb.AppendFormat("RadioId:    {0}\n", NodeId);
            sb.AppendFormat("Node Count: {0}\n", NodeCount);
            sb.AppendFormat("Fixes:      {0}\n", Fixes);
            sb.AppendFormat("RxCount:    {0}\n", _rxCount.Value);
            sb.AppendFormat("TxCount:    {0}\n", _txCount.Value);
            sb.AppendFormat("Status:     {0}\n", _status.Value);
            sb.AppendFormat("Frame Id:   {0}\n", _frameId.Value);
            foreach (var parameter in _atParameters)
            {
                sb.Append(parameter.ToString());
            }
            return sb.ToString();
        }
    }
}
