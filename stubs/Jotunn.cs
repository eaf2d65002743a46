// Stand-in for Jotunn, the piece library, which can't be had here: it hands out empty prefabs and
// keeps the pieces added to it by prefab name, from where the host builds them.
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        public string Item { get; set; }
        public int Amount { get; set; }
        public bool Recover { get; set; }
    }

    public class PieceConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string PieceTable { get; set; }
        public RequirementConfig[] Requirements { get; set; }
    }
}

namespace Jotunn.Entities
{
    public class CustomPiece
    {
        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            PiecePrefab = piecePrefab;
            PieceConfig = pieceConfig;
        }

        public GameObject PiecePrefab { get; }
        public PieceConfig PieceConfig { get; }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();

        /// <summary>An inactive prefab holding a ZNetView. The cube that addMesh asks for is not built:
        /// no caller asks for it.</summary>
        public GameObject CreateEmptyPrefab(string name, bool addMesh)
        {
            var prefab = new GameObject(name);
            prefab.SetActive(false);
            prefab.AddComponent<ZNetView>();
            return prefab;
        }
    }

    public class PieceManager
    {
        private readonly Dictionary<string, CustomPiece> _pieces = new Dictionary<string, CustomPiece>();

        public static PieceManager Instance { get; } = new PieceManager();

        public bool AddPiece(CustomPiece customPiece)
        {
            _pieces[customPiece.PiecePrefab.name] = customPiece;
            return true;
        }

        public CustomPiece GetPiece(string pieceName) => _pieces.TryGetValue(pieceName, out CustomPiece piece) ? piece : null;
    }
}
