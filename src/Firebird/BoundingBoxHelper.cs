/*
 * Computes an axis-aligned box around every vertex position of a model by reading raw vertex bytes
 * back from each mesh part's vertex buffer. Positions are used as stored, with no bone transforms
 * applied, and each mesh's minimum and maximum are merged into the model's.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;

namespace Firebird
{
    static class BoundingBoxHelper
    {
        public static BoundingBox CalculateBoundingBox(Model model)
        {
            // Both corners start inverted, so the first Vector3.Min and Max take a real vertex. A
            // model with no meshes returns this inverted box.
            Vector3 MaxBB = new Vector3(Single.MinValue, Single.MinValue, Single.MinValue);
            Vector3 MinBB = new Vector3(Single.MaxValue, Single.MaxValue, Single.MaxValue);

            foreach (ModelMesh mesh in model.Meshes)
            {
                Vector3 meshMaxBB = new Vector3(Single.MinValue, Single.MinValue, Single.MinValue);
                Vector3 meshMinBB = new Vector3(Single.MaxValue, Single.MaxValue, Single.MaxValue);

                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    int stride = part.VertexBuffer.VertexDeclaration.VertexStride;
                    // This holds one block of bytes per vertex: a 32-byte stride and 100 vertices
                    // give 3200 bytes.
                    byte[] vertexData = new byte[stride * part.NumVertices];    // set up space for data
                    // VertexOffset counts vertices, so it is scaled by stride into a byte offset.
                    // An element size of 1 makes every length a byte count.
                    part.VertexBuffer.GetData(part.VertexOffset * stride, vertexData, 0, vertexData.Length, 1);    // get the data

                    Vector3 vec = new Vector3(0, 0, 0);
                    for (int i = 0; i < vertexData.Length; i += stride)     // go through my vertex buffer one vertex at a time
                    {
                        // The position is read as three 4-byte floats at the start of each vertex.
                        vec.X = BitConverter.ToSingle(vertexData, i);       // grab the position from the array
                        vec.Y = BitConverter.ToSingle(vertexData, i + 4);
                        vec.Z = BitConverter.ToSingle(vertexData, i + 8);

                        meshMinBB = Vector3.Min(meshMinBB, vec);
                        meshMaxBB = Vector3.Max(meshMaxBB, vec);
                    }
                }
                MinBB = Vector3.Min(MinBB, meshMinBB);
                MaxBB = Vector3.Max(MaxBB, meshMaxBB);
            }

            return new BoundingBox(MinBB, MaxBB);
        }
    }
}
