// Stands in for the UI helper library: named progress counters, made on first use.
using System.Collections.Generic;

namespace ObdaLin.Library.DP.UIHelper.Progress
{
    public class ProgressCollection
    {
        public class Item
        {
            public string Name = "";
            public int Count;
            public int Step;
        }

        protected Dictionary<string, Item> items = new Dictionary<string, Item>();

        public Item Get(string name)
        {
            lock (this.items)
            {
                Item item;
                if (!this.items.TryGetValue(name, out item))
                {
                    item = new Item();
                    this.items.Add(name, item);
                }
                return item;
            }
        }
    }
}
