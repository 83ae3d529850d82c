/*
 * Holds the selected array configuration type, the master and slave device descriptions, and a
 * connected flag, raising a separate event for each kind of change. Changing the configuration
 * type or the devices always clears the connected flag, so a caller must call SetConnection(true)
 * again afterwards. Those resets raise only ConfigurationTypeChangedEvent or DevicesChangedEvent,
 * not ConnectionChangedEvent. The single-device setters skip unchanged values, while SetNewDevices
 * always applies and notifies.
 */
using CommunicationShared;
using System;

namespace MiraNeoParameters
{
	public class ConnectionConfigurationItem
	{
		public event Action ConfigurationTypeChangedEvent;
		public event Action DevicesChangedEvent;
		public event Action ConnectionChangedEvent;

		protected ConfigurationTypeEnum _configurationType;
		protected DeviceDescription _deviceMaster;
		protected DeviceDescription _deviceSlave;
		protected bool _isConnected;

		public ConfigurationTypeEnum ConfigurationType { get { return _configurationType; } }
		public bool IsType8x4 { get { return (_configurationType == ConfigurationTypeEnum.TYPE_8x4); } }
		public bool IsType16x4 { get { return (_configurationType == ConfigurationTypeEnum.TYPE_16x4); } }
		public bool IsType8x8 { get { return (_configurationType == ConfigurationTypeEnum.TYPE_8x8); } }

		public DeviceDescription DeviceMaster { get { return _deviceMaster; } }
		public DeviceDescription DeviceSlave { get { return _deviceSlave; } }

		public bool IsConnected { get { return _isConnected; } }
		public bool IsConnectedMaster { get { return (_deviceMaster != null) && _isConnected; } }
		/// <summary>
		/// In TYPE_8x4 the slave is never reported as connected, even when a slave device is set
		/// and the flag is true.
		/// </summary>
		public bool IsConnectedSlave { get { return !IsType8x4 && (_deviceSlave != null) && _isConnected; } }

		public ConnectionConfigurationItem()
		{
			_configurationType = ConfigurationTypeEnum.TYPE_8x4;
			_deviceMaster = null;
			_deviceSlave = null;
			// Going through SetNewDevices rather than only assigning fields leaves the connected
			// flag false from the start.
			SetNewDevices(_deviceMaster, _deviceSlave);
		}

		public void SetNewConfigurationType(ConfigurationTypeEnum type)
		{
			if (_configurationType == type)
			{
				return;
			}
			_configurationType = type;
			// A new type invalidates the current link, so the flag drops without raising
			// ConnectionChangedEvent.
			_isConnected = false;
			ConfigurationTypeChangedEvent?.Invoke();
		}

		public void SetNewMaster(DeviceDescription master)
		{
			if (DeviceDescription.Equal(_deviceMaster, master))
			{
				return;
			}
			SetNewDevices(master, _deviceSlave);
		}

		public void SetNewSlave(DeviceDescription slave)
		{
			if (DeviceDescription.Equal(_deviceSlave, slave))
			{
				return;
			}
			SetNewDevices(_deviceMaster, slave);
		}

		public void SetNewDevices(DeviceDescription master, DeviceDescription slave)
		{

			_deviceMaster = master;
			_deviceSlave = slave;
			// A device given as both master and slave is kept as master, and the slave slot is
			// cleared.
			if (master != null && DeviceDescription.Equal(_deviceSlave, master))
			{
				_deviceSlave = null;
			}
			// A non-null master equal to the slave was already removed above, so this can match
			// only when the master is null, and then it depends on how DeviceDescription.Equal
			// treats null.
			if (_deviceSlave != null && DeviceDescription.Equal(_deviceMaster, _deviceSlave))
			{
				_deviceMaster = null;
			}
			// No equality check here, so calling this with the current devices still drops the
			// connection and raises DevicesChangedEvent.
			_isConnected = false;
			DevicesChangedEvent?.Invoke();
		}

		public void SetConnection(bool isConnected)
		{
			if (_isConnected == isConnected)
			{
				return;
			}
			_isConnected = isConnected;
			ConnectionChangedEvent?.Invoke();
		}
	}
}
