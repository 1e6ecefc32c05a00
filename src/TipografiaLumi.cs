using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fuente de los textos de la interfaz. De momento la fuente integrada de la UI; cambiarla aquí
/// cambia todos los textos creados por código.
/// </summary>
public static class TipografiaLumi
{
    private static Font _fuente;

    public static void Aplicar(Text texto)
    {
        if (texto == null) return;
        // Cargada una vez y compartida por todos los textos.
        if (_fuente == null) _fuente = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        texto.font = _fuente;
    }
}
