using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses
{
    /// <summary>
    /// The commands received that still wait for their response, by id.
    /// </summary>
    public class PacketQueue
    {
        private readonly Dictionary<Guid, (CommandBase Command, DateTime Received)> _pending = new Dictionary<Guid, (CommandBase, DateTime)>();
        private readonly object _lock = new object();

        public void Add(CommandBase command)
        {
            lock (_lock)
            {
                _pending[command.Id] = (command, DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Takes the command out; false when no command with this id waits.
        /// </summary>
        public bool Remove(Guid id)
        {
            lock (_lock)
            {
                return _pending.Remove(id);
            }
        }

        /// <summary>
        /// Takes out and returns the commands that have waited longer than <paramref name="timeOut"/>.
        /// </summary>
        public IList<CommandBase> RemoveExpired(TimeSpan timeOut)
        {
            lock (_lock)
            {
                var limit = DateTime.UtcNow - timeOut;
                var expired = _pending.Values.Where(p => p.Received < limit).Select(p => p.Command).ToList();
                foreach (var command in expired)
                    _pending.Remove(command.Id);
                return expired;
            }
        }

        public void Reset()
        {
            lock (_lock)
            {
                _pending.Clear();
            }
        }
    }
}
