using System;
using System.Collections.Generic;
using System.Text;
using App.Inventory;
using Storage;

namespace Allocation
{
    /// <summary>
    /// A mutable value type: every assignment or return copies all six fields, so calling a setter
    /// on a copy leaves the original, or a key already stored in a collection, unchanged.
    /// </summary>
    internal struct ReservationKey : IEquatable<ReservationKey>
    {
        private ObjectRunSpace _ownerObjectRunSpace;
        private InventoryTracker _inventoryData;
        private BillOfMaterialsGroupRunSpace _billOfMaterialsGroupRunSpace;
        private BillOfMaterialsRunSpace _billOfMaterialsRunSpace;
        private string _componentId;
        private string _lotId;

        /// <summary>
        /// Create a struct containig info about a stocked item, including parent owner object and the item that was stocked.
        /// </summary>
        /// <param name="stockedObjectRunSpace">Runspace for the object that is owned, for example the Source, the Server, or the Destination.</param>
        /// <param name="inventoryData">The inventory data for the item that was stocked. This can be an object or a material</param>
        /// <param name="billOfMaterialsGroupRunSpace">The Bill Of Materials group to which the stocked data belongs. This will be null if the stocked item is not a component of bill of materials.</param>
        /// <param name="billOfMaterialsRunSpace">The Bill of Materials Component row that the stocked item connects to.</param>
        /// <param name="compId">The ComponentID of the item that was stocked, used for keying into the proper bill of materials</param>
        /// <param name="lotId">The Lot ID for component items.</param>
        public ReservationKey(ObjectRunSpace stockedObjectRunSpace, InventoryTracker inventoryData, BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace, BillOfMaterialsRunSpace billOfMaterialsRunSpace, string compId, string lotId)
        {
            _ownerObjectRunSpace = stockedObjectRunSpace;
            _inventoryData = inventoryData;
            _billOfMaterialsGroupRunSpace = billOfMaterialsGroupRunSpace;
            _billOfMaterialsRunSpace = billOfMaterialsRunSpace;
            _componentId = compId;
            _lotId = lotId;
        }

        /// <summary>
        /// Runspace for the object that is owned, for example the Source, the Server, or the Destination.
        /// </summary>
        public ObjectRunSpace GetOwnerObject()
        {
            return _ownerObjectRunSpace;
        }

        /// <summary>
        /// Changing a field changes Equals and GetHashCode, so a key should not be altered between
        /// storing and looking it up.
        /// </summary>
        public void SetOwnerObject(ObjectRunSpace value)
        {
            _ownerObjectRunSpace = value;
        }

        /// <summary>
        /// The item that was stocked. This can be an object or a material
        /// </summary>
        public InventoryTracker GetInventoryData()
        {
            return _inventoryData;
        }

        public void SetInventoryData(InventoryTracker value)
        {
            _inventoryData = value;
        }

        /// <summary>
        /// The Bill Of Materials Group that is allocated to the parent stock data. This will be null if the item is not a component of bill of 
        /// materials.
        /// </summary>
        public BillOfMaterialsGroupRunSpace BillOfMaterialsGroupRunSpace
        {
            get { return _billOfMaterialsGroupRunSpace; }
            set { _billOfMaterialsGroupRunSpace = value; }
        }

        /// <summary>
        /// The Bill Of Materials component row that the stocked item connects to.
        /// </summary>
        public BillOfMaterialsRunSpace BillOfMaterialsRunSpace
        {
            get { return _billOfMaterialsRunSpace; }
            set { _billOfMaterialsRunSpace = value; }
        }

        /// <summary>
        /// The ComponentID of the item that was stocked, used for keying into the proper bill of materials.
        /// </summary>
        public string GetComponentId()
        {
            return _componentId;
        }

        public void SetComponentId(string value)
        {
            _componentId = value;
        }

        /// <summary>
        /// The Lot ID for component items.
        /// </summary>
        public string GetLotId()
        {
            return _lotId;
        }

        public void SetLotId(string value)
        {
            _lotId = value;
        }

        /// <summary>
        /// Produces text such as "StockKey { OwnerObjectRunSpace = ..., ..., LotID = x }". A null
        /// member adds nothing after its "= ".
        /// </summary>
        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            str.Append("StockKey");
            str.Append(" { ");
            // PrintMembers always returns true, so a space always precedes the closing brace.
            if (PrintMembers(str))
            {
                str.Append(' ');
            }

            str.Append('}');
            return str.ToString();
        }

        private bool PrintMembers(StringBuilder str)
        {
            str.Append("OwnerObjectRunSpace = ");
            str.Append(GetOwnerObject());
            str.Append(", InventoryData = ");
            str.Append(GetInventoryData());
            str.Append(", BillOfMaterialsGroupRunSpace = ");
            str.Append(BillOfMaterialsGroupRunSpace);
            str.Append(", BillOfMaterialsRunSpace = ");
            str.Append(BillOfMaterialsRunSpace);
            str.Append(", ComponentID = ");
            str.Append(GetComponentId());
            str.Append(", LotID = ");
            str.Append(GetLotId());
            return true;
        }

        public static bool operator !=(ReservationKey left, ReservationKey right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Forwards to the typed Equals, so == and Equals never disagree.
        /// </summary>
        public static bool operator ==(ReservationKey left, ReservationKey right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Must combine the same six fields that Equals compares, so equal keys always hash alike.
        /// Null fields hash to 0 through the default comparer, so a key with every field null
        /// hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            int num = EqualityComparer<ObjectRunSpace>.Default.GetHashCode(_ownerObjectRunSpace);
            // Multiply-and-add mixes each field in order, so swapping two fields' values changes
            // the hash. Overflow wraps in the default unchecked context instead of throwing.
            num = num * -1521134295 + EqualityComparer<InventoryTracker>.Default.GetHashCode(_inventoryData);
            num = num * -1521134295 + EqualityComparer<BillOfMaterialsGroupRunSpace>.Default.GetHashCode(_billOfMaterialsGroupRunSpace);
            num = num * -1521134295 + EqualityComparer<BillOfMaterialsRunSpace>.Default.GetHashCode(_billOfMaterialsRunSpace);
            num = num * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_componentId);
            return num * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_lotId);
        }

        /// <summary>
        /// A null or any boxed non-ReservationKey object returns false, never throws.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ReservationKey && Equals((ReservationKey)obj);
        }

        /// <summary>
        /// EqualityComparer.Default treats two nulls as equal and a null against a non-null as
        /// unequal, so partly empty keys compare without throwing. A default-constructed key equals
        /// any other default-constructed key.
        /// </summary>
        public bool Equals(ReservationKey other)
        {
            return EqualityComparer<ObjectRunSpace>.Default.Equals(_ownerObjectRunSpace, other._ownerObjectRunSpace) &&
                   EqualityComparer<InventoryTracker>.Default.Equals(_inventoryData, other._inventoryData) &&
                   EqualityComparer<BillOfMaterialsGroupRunSpace>.Default.Equals(_billOfMaterialsGroupRunSpace, other._billOfMaterialsGroupRunSpace) &&
                   EqualityComparer<BillOfMaterialsRunSpace>.Default.Equals(_billOfMaterialsRunSpace, other._billOfMaterialsRunSpace) &&
                   EqualityComparer<string>.Default.Equals(_componentId, other._componentId) &&
                   EqualityComparer<string>.Default.Equals(_lotId, other._lotId);
        }

        /// <summary>
        /// Outputs follow the constructor's parameter order, so deconstructing and passing the six
        /// values back to the constructor yields an equal key.
        /// </summary>
        public void Deconstruct(out ObjectRunSpace stockedObjectRunSpace, out InventoryTracker inventoryData, out BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace, out BillOfMaterialsRunSpace billOfMaterialsRunSpace, out string compId, out string lotId)
        {
            stockedObjectRunSpace = GetOwnerObject();
            inventoryData = GetInventoryData();
            billOfMaterialsGroupRunSpace = BillOfMaterialsGroupRunSpace;
            billOfMaterialsRunSpace = BillOfMaterialsRunSpace;
            compId = GetComponentId();
            lotId = GetLotId();
        }
    }
}
