/*
 * Returns the first recipe whose output is this ItemDrop, or null when none matches.
 */
using System.Linq;

namespace Bravetix.Lib
{
    public static class ObjectDBExt
    {
        public static Recipe GetRecipe(this ObjectDB self, ItemDrop itemDrop)
        {
            return self.m_recipes.FirstOrDefault(r => r.m_item == itemDrop);
        }
    }
}
