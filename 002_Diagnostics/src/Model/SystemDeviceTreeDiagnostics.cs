using System.Collections.Generic;
using System.Linq;

namespace Diagnostics.Model
{
    /// <summary>
    /// The chassis of the machine and the cards in their slots. Cards are held here, each
    /// referring to its chassis, so the graph has no cycle.
    /// </summary>
    public sealed class SystemDeviceTreeDiagnostics
    {
        public SystemDeviceTreeDiagnostics()
        {
            Chassis = new List<ChassisDiagnostics>();
            Cards = new List<CardDiagnostics>();
        }

        public List<ChassisDiagnostics> Chassis { get; set; }

        public List<CardDiagnostics> Cards { get; set; }

        public IEnumerable<T> FindAllCards<T>() where T : CardDiagnostics
        {
            return Cards.OfType<T>();
        }

        /// <summary>
        /// The card of this kind in the slot of the chassis, or null.
        /// </summary>
        public T FindCard<T>(int chassisIndex, int slotIndex) where T : CardDiagnostics
        {
            return FindAllCards<T>().FirstOrDefault(card => card.Chassis.Index == chassisIndex && card.SlotIndex == slotIndex);
        }
    }
}
