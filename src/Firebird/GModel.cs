/*
 * Bundles a model with its skinning data, textures, material colours and emissive settings; the
 * copy constructor shares every reference except MaterialColors, which it clones so tinting a copy
 * leaves the source unchanged.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;


namespace Firebird
{
    public class GModel
    {
        public Model model;
        public SkinnedModel.SkinningData skinningData;
        public Texture2D Texture;
        public Vector3[] MaterialColors;
        public float Emissive;
        public Texture2D EmissiveTexture;
        public bool IsWaterfall;
        public string TexturePath, EmissivePath;

        public GModel()
        {
        }

        public GModel(GModel gm)
        {
            model = gm.model;
            skinningData = gm.skinningData;
            Texture = gm.Texture;
            // Cloning the array lets code assign new entries on the copy without changing the
            // shared original; a null array stays null.
            MaterialColors = gm.MaterialColors != null ? (Vector3[])gm.MaterialColors.Clone() : null;
            Emissive = gm.Emissive;
            EmissiveTexture = gm.EmissiveTexture;
            IsWaterfall = gm.IsWaterfall;
            TexturePath = gm.TexturePath;
            EmissivePath = gm.EmissivePath;
        }

        /// <summary>
        /// Two models count as equal when they share the same model reference and both texture
        /// paths; colours, emissive values and the waterfall flag are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            GModel gm = obj as GModel;
            return (gm != null) && (this.model == gm.model) && (this.TexturePath == gm.TexturePath) && (this.EmissivePath == gm.EmissivePath);
        }

        public override string ToString()
        {
            return model.ToString();
        }
    }
}
