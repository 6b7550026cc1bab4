/*
 * Holds generation control items in an ordered list that can be searched by id or by 1-based
 * position. Each item has an id, a file name, a generate flag, a destination and a remark. The
 * generate flag reads true for every item while AGPVars.GenAllFiles is set, whatever value was
 * stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORLERO
{
    public class AGControlItem
    {
        public string ItemId = String.Empty;
        public string ItemFn = String.Empty;
        bool _ItemGen = false;
        public bool ItemGen
        {
            get
            {
                // The stored flag is left untouched, so clearing GenAllFiles brings back each
                // item's own setting.
                if (AGPVars.GenAllFiles) return true;
                else return _ItemGen;
            }
            set
            {
                _ItemGen = value;
            }
        }
        public string ItemDest = String.Empty;
        public string ItemRemark = String.Empty;
        /// <summary>
        /// Key is another name for ItemId; setting it changes the id that lookups match.
        /// </summary>
        public string Key
        {
            get
            {
                return ItemId;
            }
            set
            {
                ItemId = value;
            }
        }
    }
    public class AGControlItems
    {
        private List<AGControlItem> _ControlList = new List<AGControlItem>();
        private int ControlItemCount { get { return _ControlList.Count; } }
        public int Count() { return ControlItemCount; }
        public void Clear()
        {
            _ControlList.Clear();
        }
        /// <summary>
        /// Strings match ItemId exactly and case-sensitively; Int16 and Int32 are positions from 1
        /// to the count; any other type, such as a long, gives false.
        /// </summary>
        public bool ItemExist(object Index)
        {
            if (Index is string)
            {
                return ControlItemExist((string)Index);
            }
            else if (Index is Int16 || Index is Int32)
            {
                Int32 i = Convert.ToInt32(Index);
                return (i >= 1) && (i <= ControlItemCount);
            }
            return false;
        }
        private bool ControlItemExist(string Index)
        {
            return _ControlList.Find(item => item.ItemId == Index) != null;
        }
        /// <summary>
        /// Follows the same index rules as ItemExist and returns null wherever that gives false;
        /// Delete relies on it to find what to remove.
        /// </summary>
        public AGControlItem Item(Object Index)
        {
            if (Index is string)
            {
                return _ControlList.Find(item => item.ItemId == ((string)Index));
            }
            else if (Index is Int16 || Index is Int32)
            {
                Int32 i = Convert.ToInt32(Index);
                if (i >= 1 && i <= ControlItemCount)
                {
                    return _ControlList.ElementAt(i - 1);
                }
            }
            return null;
        }
        public bool Add(string ItemId, string ItemFn, bool ItemGen, string ItemRemark)
        {
            // An empty id or one already present is refused with false, so no item is added in
            // either case.
            if (ItemId == String.Empty) return false;

            if (ControlItemExist(ItemId)) return false;

            AGControlItem ThisControlItem = new AGControlItem();
            ThisControlItem.ItemId = ItemId;
            ThisControlItem.ItemFn = ItemFn;
            ThisControlItem.ItemGen = ItemGen;
            ThisControlItem.ItemRemark = ItemRemark;
            _ControlList.Add(ThisControlItem);
            return true;
        }
        public bool Delete(Object Index)
        {
            AGControlItem SubItem = Item(Index);
            if (SubItem != null)
            {
                _ControlList.Remove(SubItem);
                return true;
            }
            return false;
        }
    }
}
