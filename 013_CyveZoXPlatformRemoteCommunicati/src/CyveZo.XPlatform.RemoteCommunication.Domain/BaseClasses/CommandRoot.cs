/*
 * Holds one packet: the sender's sequence number, the side that sent it, and its commands,
 * responses and events. Each list starts empty, so a packet built with only some of them still
 * enumerates the others in ToString.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses
{
    /// <summary>
    /// One packet between Central and Peripheral.
    /// </summary>
    public class CommandRoot
    {
        /// <summary>
        /// Number of the packet, counted by the sender.
        /// </summary>
        public long SequenceNo { get; set; }

        public CommandOrigin Origin { get; set; }

        public IEnumerable<CommandBase> Commands { get; set; } = new CommandBase[0];

        /// <summary>
        /// Responses is an IList while the others are IEnumerable; its default is a fixed-size
        /// array, so calling Add on it throws until a list is assigned.
        /// </summary>
        public IList<ResponseBase> Responses { get; set; } = new ResponseBase[0];

        public IEnumerable<EventBase> Events { get; set; } = new EventBase[0];

        public override string ToString()
        {
            return $"SequenceNo={SequenceNo}, Origin={Origin}, Commands=[{string.Join(", ", Commands.Select(c => c.CommandType.Name))}], " +
                   $"Responses=[{string.Join(", ", Responses.Select(r => r.GetType().Name))}], Events=[{string.Join(", ", Events.Select(e => e.EventType.Name))}]";
        }
    }
}
