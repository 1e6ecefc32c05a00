using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Textos del juego, leídos una vez de la tabla Resources/Localizacion.txt. Cada texto es un bloque:
/// una línea <c>[clave]</c> y debajo sus líneas hasta la siguiente clave (se guardan los saltos de
/// línea; las líneas en blanco del principio y del final del bloque no cuentan).
/// </summary>
public static class Localizacion
{
    private static Dictionary<string, string> _textos;

    /// <summary>Texto de la clave; una clave desconocida vuelve tal cual (se ve en pantalla qué falta).</summary>
    public static string T(string clave)
    {
        if (_textos == null) _textos = Cargar();
        if (clave != null && _textos.TryGetValue(clave, out string texto)) return texto;
        return clave;
    }

    private static Dictionary<string, string> Cargar()
    {
        var tabla = new Dictionary<string, string>();
        TextAsset recurso = Resources.Load<TextAsset>("Localizacion");
        if (recurso == null)
        {
            Debug.LogWarning("[Lumi] Falta Resources/Localizacion: se mostrarán las claves.");
            return tabla;
        }

        string clave = null;
        var lineas = new List<string>();
        foreach (string bruta in recurso.text.Replace("\r\n", "\n").Split('\n'))
        {
            string linea = bruta.TrimEnd();
            if (linea.StartsWith("[") && linea.EndsWith("]"))
            {
                Anotar(tabla, clave, lineas);
                clave = linea.Substring(1, linea.Length - 2).Trim();
                lineas.Clear();
            }
            // Lines before the first key are the file's own notes.
            else if (clave != null)
            {
                lineas.Add(linea);
            }
        }
        Anotar(tabla, clave, lineas);
        return tabla;
    }

    private static void Anotar(Dictionary<string, string> tabla, string clave, List<string> lineas)
    {
        if (clave == null) return;
        int desde = 0, hasta = lineas.Count;
        while (desde < hasta && lineas[desde].Length == 0) desde++;
        while (hasta > desde && lineas[hasta - 1].Length == 0) hasta--;
        tabla[clave] = string.Join("\n", lineas.GetRange(desde, hasta - desde));
    }
}
