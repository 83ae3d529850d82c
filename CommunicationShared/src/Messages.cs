/*
 * Control messages are passed between threads through a queue. Each Message carries a MessageType,
 * and subclasses add payload such as device addresses or a master flag. MessageQueue hands
 * messages out first in, first out, under a lock on its list. Equality looks only at the type,
 * which lets ContainsMessageType probe the queue with a fresh message that has no payload.
 */
using System;
using System.Collections.Generic;

namespace CommunicationShared
{
    /// <summary>
    /// Shorter twin of MessageType (MessageType.cs); the engine and messages use MessageType.
    /// </summary>
    public enum MessageTypeShort
    {
        StartCommunication,
        StartPairCommunication,
        FinishCommunication,
        HeartbeatMaster,
        HeartbeatSlave,
        IdentRequest,
        SetMainState
    }

    /// <summary>
    /// Two messages are equal whenever their MessageType matches, whatever their subclass or
    /// payload. For example, two StartCommunicationMessage instances with different addresses
    /// compare equal.
    /// </summary>
    public class Message : IEquatable<Message>
    {
        public MessageType MessageType { get; private set; }

        public Message(MessageType type)
        {
            this.MessageType = type;
        }

        public bool Equals(Message other)
        {
            return this.MessageType == other.MessageType;
        }
    }

    public class MessageQueue
    {
        /// <summary>
        /// Every member locks on this list itself. The initial capacity of 50 only presizes the
        /// list; it is not a limit.
        /// </summary>
        protected List<Message> messageQueue = new List<Message>(50);

        public void PushMessage(Message m)
        {
            lock (messageQueue)
                messageQueue.Add(m);
        }

        /// <summary>
        /// Returns null when the queue is empty. A null entry at the head is not removed, so every
        /// later call also returns null until ClearQueue runs.
        /// </summary>
        public Message GetNextMessage()
        {
            Message result = null;
            lock (messageQueue)
            {
                if (messageQueue.Count > 0)
                {
                    Message message = messageQueue[0];
                    if (message != null)
                    {
                        result = message;
                        // Removing index 0 shifts the remaining entries forward, which keeps
                        // arrival order.
                        messageQueue.RemoveAt(0); //deque
                    }
                }
            }
            return result;
        }

        public bool ContainsMessageType(MessageType type)
        {
            bool result;
            lock (messageQueue)
            {
                // List.Contains uses Equals above, so this reports any queued message of that
                // type, whatever its payload.
                result = messageQueue.Contains(new Message(type));
            }
            return result;
        }

        public void ClearQueue()
        {
            lock (messageQueue)
            {
                messageQueue.Clear();
            }
        }
    }

    public class StartCommunicationMessage : Message
    {
        public string DeviceAddress { get; protected set; }
        public string ServerAddress { get; protected set; }

        public StartCommunicationMessage(string deviceAddress, string serverAddress):
            base(MessageType.StartCommunication)
        {
            DeviceAddress = deviceAddress;
            ServerAddress = serverAddress;
        }
    }

    public class StartPairCommunicationMessage : Message
    {
        public bool Is8x4 { get; protected set; }
        public bool Is16x4 { get; protected set; }
        public bool Is8x8 { get; protected set; }
        public string MasterDeviceAddress { get; protected set; }
        public string SlaveDeviceAddress { get; protected set; }

        /// <summary>
        /// The constructor is protected, so instances come only from the three factories below.
        /// Each factory sets exactly one layout flag and leaves the other two false.
        /// </summary>
        protected StartPairCommunicationMessage(string masterDeviceAddress, string slaveDeviceAddress):
            base(MessageType.StartCommunication)
        {
            MasterDeviceAddress = masterDeviceAddress;
            SlaveDeviceAddress = slaveDeviceAddress;
        }

        public static StartPairCommunicationMessage New8x4(string masterDeviceAddress)
        {
            // The 8x4 layout has no slave device, so SlaveDeviceAddress is an empty string.
            return new StartPairCommunicationMessage(masterDeviceAddress, "") { Is8x4 = true };
        }

        public static StartPairCommunicationMessage New16x4(string masterDeviceAddress, string slaveDeviceAddress)
        {
            return new StartPairCommunicationMessage(masterDeviceAddress, slaveDeviceAddress) { Is16x4 = true };
        }

        public static StartPairCommunicationMessage New8x8(string masterDeviceAddress, string slaveDeviceAddress)
        {
            return new StartPairCommunicationMessage(masterDeviceAddress, slaveDeviceAddress) { Is8x8 = true };
        }
    }

    public class FinishCommunicationMessage : Message
    {
        public FinishCommunicationMessage() : base(MessageType.FinishCommunication) { }
    }

    public class HeartbeatMasterMessage : Message
    {
        public HeartbeatMasterMessage() : base(MessageType.HeartbeatMaster) { }
    }

    public class HeartbeatSlaveMessage : Message
    {
        public HeartbeatSlaveMessage() : base(MessageType.HeartbeatSlave) { }
    }

    public class IdentRequestMessage : Message
    {
        public IdentRequestMessage() : base(MessageType.IdentRequest) { }
    }

    public class SetMainStateMessage : Message
    {
        /// <summary>
        /// Set once by the constructor; subclasses may reassign it.
        /// </summary>
        public bool IsMaster { get; protected set; }

        public SetMainStateMessage(bool isMaster) : base (MessageType.SetMainState)
        {
            IsMaster = isMaster;
        }
    }
}
