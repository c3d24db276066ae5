/*
 * Gives a Piece's prefab name, its stable name hash, and a stack-or-pile check, all from the
 * object name through Utils.GetPrefabName.
 */
namespace Bravetix.Lib
{
    public static class PieceExt
    {
        public static int GetPrefabHash(this Piece piece)
        {
            return piece.GetPrefabName().GetStableHashCode();
        }

        public static string GetPrefabName(this Piece piece)
        {
            return Utils.GetPrefabName(piece.name);
        }

        public static bool IsStackOrPile(this Piece piece)
        {
            var name = piece.GetPrefabName();

            // Only the suffix is tested, so "wood_stack" or "stone_pile" gives true.
            return name.EndsWith("_stack") || name.EndsWith("_pile");
        }
    }
}
