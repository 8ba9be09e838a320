using System;

namespace Telranex.Network
{
    /// <summary>
    /// A network operation with an ID. It is started once with its start arguments, completes once
    /// with success or failure, and then calls back whoever started it.
    /// </summary>
    public abstract class NetworkOperation
    {
        /// <summary>
        /// Bit flags, so that the IDs of the running operations can be OR'd and tested with masks.
        /// </summary>
        [Flags]
        public enum ID
        {
            None = 0,
            Connecting = 1 << 0,
            ConnectingMaster = 1 << 1,
            ConnectingGame = 1 << 2,
            JoinLobby = 1 << 3,
            LeaveLobby = 1 << 4,
            JoinGame = 1 << 5,
            CreateGame = 1 << 6,
            RejoinGame = 1 << 7,
            AutoJoinRandomGame = 1 << 8,
            LeaveRoom = 1 << 9,
            Disconnect = 1 << 10,
            DisconnectFromGame = 1 << 11,
            DisconnectFromMaster = 1 << 12,
            Reconnect = 1 << 13,
            WaitForRoomFill = 1 << 14,

            /// <summary>
            /// The operations that enter a room.
            /// </summary>
            JoinOrCreateOperationMask = JoinGame | CreateGame | RejoinGame
        }

        private bool isRunning;
        private Action<bool> endCallback;

        public ID Id => GetId();

        protected abstract ID GetId();

        protected abstract Type GetStartArgsType();

        protected abstract void OnStart(DefaultStartArgs args);

        /// <summary>
        /// Called once when the operation completes, before the end callback.
        /// </summary>
        protected virtual void OnComplete()
        {
        }

        /// <summary>
        /// The arguments must be of the type the operation names in GetStartArgsType.
        /// </summary>
        public void Start(DefaultStartArgs args, Action<bool> endCallback)
        {
            if (!GetStartArgsType().IsInstanceOfType(args))
            {
                throw new ArgumentException("Operation " + Id + " needs start arguments of type " + GetStartArgsType().Name);
            }

            this.endCallback = endCallback;
            isRunning = true;
            OnStart(args);
        }

        /// <summary>
        /// Only the first call counts; later ones are ignored.
        /// </summary>
        protected void Complete(bool success)
        {
            if (!isRunning)
            {
                return;
            }

            isRunning = false;
            OnComplete();
            endCallback?.Invoke(success);
        }
    }
}
