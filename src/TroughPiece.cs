using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace ObdeVex
{
    /// <summary>
    /// The feeding trough: a piece on the hammer whose container holds the food a player puts in.
    /// </summary>
    internal class TroughPiece : MonoBehaviour
    {
        internal const string PrefabName = "piece_feedingtrough";

        internal static void Register()
        {
            GameObject prefab = PrefabManager.Instance.CreateEmptyPrefab(PrefabName, false);
            prefab.layer = LayerMask.NameToLayer("piece");
            Mesh mesh = MeshBlob.LoadMesh("trough.ctm");
            prefab.AddComponent<MeshFilter>().sharedMesh = mesh;
            prefab.AddComponent<MeshRenderer>().material.mainTexture = MeshBlob.LoadTexture("trough.png", false);
            // The collider is the mesh's box, so animals and players bump into what they see.
            var collider = prefab.AddComponent<BoxCollider>();
            collider.center = mesh.bounds.center;
            collider.size = mesh.bounds.size;
            prefab.AddComponent<Container>().m_name = "Feeding trough";
            prefab.AddComponent<TroughPiece>();

            PieceManager.Instance.AddPiece(new CustomPiece(prefab, false, new PieceConfig
            {
                Name = "Feeding trough",
                Description = "Animals nearby eat the food put in it.",
                PieceTable = "Hammer",
                Requirements = new[] { new RequirementConfig { Item = "Wood", Amount = 10, Recover = true } },
            }));
        }
    }
}
