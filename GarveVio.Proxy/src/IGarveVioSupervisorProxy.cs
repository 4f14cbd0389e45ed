using GarveVio.Proxy.StorageClasses;
using System;
using System.Collections.Generic;

namespace GarveVio.Proxy
{
    public interface IGarveVioSupervisorProxy : INodeProxy
    {
        /// <summary>
        /// Gets the number of devices supervised by this supervisor
        /// </summary>
        short NumberOfDevices {get;}

        /// <summary>
        /// Gets or sets the mode of operation of the nodes communicating with this supervisor
        /// </summary>
        OperationalMode Mode { get; set;}

        /// <summary>
        /// Gets or sets the duty cycle of the radio network that this supervisor is part of in normal operational mode
        /// </summary>
        NetworkDutyCycle RadioDutyCycleNormal { get; set;}

        /// <summary>
        /// Gets or sets the duty cycle of the radio network that this supervisor is part of in deploy operational mode
        /// </summary>
        NetworkDutyCycle RadioDutyCycleDeploy { get; set;}

        /// <summary>
        /// Gets the radio channel number in use by the network.
        /// </summary>
        /// <returns>the channel number within a range 11 - 26. Returns 255 if unknown</returns>
        UInt16 GetChannelNumber();

        /// <summary>
        /// Gets or sets the interval at which devices connect to this supervisor for updates
        /// </summary>
        UInt16 DeployPeriodMinutes { get; set;}

        /// <summary>
        /// Gets a list of nodes supervised by this device. 
        /// Not guaranteed to be in the same order of the supervised network.
        /// </summary>
        [Obsolete("GetNodeList is deprecated, please use GetAllNodeInfos() instead.")]
        List<NodeStatus> GetNodeList {get;}

        /// <summary>
        /// Force the supervisor to update its list of nodes in the network.
        /// </summary>
        /// <returns>a list of nodes current in the network. Otherwise returns null if fails </returns>
        [Obsolete("GetNetworkStatus is deprecated, please use GetAllNodeInfos() instead.")]
        List<NodeStatus> GetNetworkStatus();

        /// <summary>
        /// Force the supervisor to update its list of nodes in the network using a " find me" routine
        /// </summary>
        /// <param name="func">a function that handles progress updates between 0.0 and 1.0</param>
        /// <returns>a list of nodes current in the network. Otherwise returns null</returns>
        [Obsolete("GetNetworkStatus is deprecated, please use GetAllNodeInfos() instead.")]
        List<NodeStatus> GetNetworkStatus(Action<double> func);

        /// <summary>
        /// This replaces GetNodeList and both GetNetworkStatus overloads, which are marked
        /// obsolete.
        /// </summary>
        List<NodeInfo> GetAllNodeInfos ();
    }
}
