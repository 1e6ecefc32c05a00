using System.IO;
using UnityEngine;

/// <summary>
/// Guardado en un archivo de texto JSON. Por defecto en Application.persistentDataPath; la ruta se
/// puede dar en el constructor (pruebas, varias ranuras).
/// </summary>
public class ProveedorArchivo : IProveedorAlmacenamiento
{
    public const string NombreArchivo = "lumi_guardado.json";

    /// <summary>Ruta completa del archivo de guardado.</summary>
    public string Ruta { get; private set; }

    public ProveedorArchivo() : this(Path.Combine(Application.persistentDataPath, NombreArchivo)) { }

    public ProveedorArchivo(string ruta)
    {
        Ruta = ruta;
    }

    /// <summary>El JSON guardado, o null si aún no hay archivo (partida nueva).</summary>
    public string Leer()
    {
        return File.Exists(Ruta) ? File.ReadAllText(Ruta) : null;
    }

    public void Escribir(string json)
    {
        // The folder may not exist yet on a first run or with a test path.
        string carpeta = Path.GetDirectoryName(Ruta);
        if (!string.IsNullOrEmpty(carpeta)) Directory.CreateDirectory(carpeta);
        File.WriteAllText(Ruta, json);
    }
}
