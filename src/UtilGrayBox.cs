using UnityEngine;

/// <summary>
/// Material gray-box ("MaterialGrayBox"): un material propio por llamada, con el shader de sprites
/// que respeta el color de vértice (los degradados de las mallas en abanico se ven tal cual).
/// </summary>
public static class UtilGrayBox
{
    /// <summary>Material nuevo teñido con el color; cada objeto recibe el suyo y puede re-teñirlo solo.</summary>
    public static Material CrearMaterial(Color color)
    {
        Material material = new Material(Shader.Find("Sprites/Default"));
        material.name = "MaterialGrayBox";
        material.color = color;
        return material;
    }

    /// <summary>Re-tiñe un material creado con <see cref="CrearMaterial"/>.</summary>
    public static void CambiarColor(Material material, Color color)
    {
        // Callers keep the material in a field that may be null when the object has no renderer.
        if (material == null) return;
        material.color = color;
    }
}
