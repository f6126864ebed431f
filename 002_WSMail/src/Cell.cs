/// <summary>
/// Holds one board cell's tile type and match item; SetRandomTile takes the type from GameMgr when
/// it exists, otherwise a random value from 1 to 5.
/// </summary>
public class Cell
    {
        public Cell()
        {
        }

        public Defines.TileTypes cellType;

        public bool IsEmpty
        {
            get { return cellType == Defines.TileTypes.Empty; }
        }
        
        public MatchItem matchItem;

        public int SetRandomTile()
        {
            if (GameMgr.Inst)
                cellType = GameMgr.Inst.PickRandomTileType();
            else
                cellType = (Defines.TileTypes)(UnityEngine.Random.Range(0, 5) + 1);

            return (int)cellType;
        }
    }
