using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Progreso guardado: luciérnagas escondidas recogidas, niveles completados y ajustes.
/// El estado se lee del proveedor la primera vez que se usa y se escribe entero (JSON) en cada cambio.
/// </summary>
public static class SistemaGuardado
{
    private static IProveedorAlmacenamiento _proveedor;
    private static DatosGuardado _datos;

    /// <summary>
    /// Dónde se guarda; por defecto un <see cref="ProveedorArchivo"/>. Asignarlo descarta el estado en
    /// memoria: el siguiente uso vuelve a leer (como al arrancar el juego de nuevo).
    /// </summary>
    public static IProveedorAlmacenamiento Proveedor
    {
        get
        {
            if (_proveedor == null) _proveedor = new ProveedorArchivo();
            return _proveedor;
        }
        set
        {
            _proveedor = value;
            _datos = null;
        }
    }

    /// <summary>El estado de la partida (se carga en el primer uso).</summary>
    public static DatosGuardado Datos
    {
        get
        {
            if (_datos == null) _datos = Cargar();
            return _datos;
        }
    }

    /// <summary>Ajustes del jugador. Tras cambiarlos, <see cref="Guardar"/> los escribe.</summary>
    public static DatosGuardado.Ajustes Ajustes => Datos.ajustes;

    public static bool LuciernagaRecogida(string clave)
    {
        return Datos.luciernagas.Contains(clave);
    }

    /// <summary>Anota una luciérnaga recogida (una vez por clave).</summary>
    public static void RegistrarLuciernaga(string clave)
    {
        if (Datos.luciernagas.Contains(clave)) return;
        Datos.luciernagas.Add(clave);
        Guardar();
    }

    /// <summary>Luciérnagas recogidas cuya clave empieza por el prefijo (el nombre de la escena).</summary>
    public static int LuciernagasConPrefijo(string prefijo)
    {
        int n = 0;
        foreach (string clave in Datos.luciernagas)
        {
            if (clave.StartsWith(prefijo, System.StringComparison.Ordinal)) n++;
        }
        return n;
    }

    public static void MarcarNivelCompletado(string escena)
    {
        if (Datos.nivelesCompletados.Contains(escena)) return;
        Datos.nivelesCompletados.Add(escena);
        Guardar();
    }

    /// <summary>Escribe el estado actual en el proveedor.</summary>
    public static void Guardar()
    {
        Proveedor.Escribir(JsonUtility.ToJson(Datos));
    }

    private static DatosGuardado Cargar()
    {
        string json = Proveedor.Leer();
        // No save yet: a new game.
        if (string.IsNullOrWhiteSpace(json)) return new DatosGuardado();

        DatosGuardado datos;
        try
        {
            datos = JsonUtility.FromJson<DatosGuardado>(json);
        }
        catch (System.Exception e)
        {
            // A damaged file should not stop the game from starting; it is overwritten on the next change.
            Debug.LogWarning("[Lumi] Guardado ilegible, se empieza partida nueva: " + e.Message);
            return new DatosGuardado();
        }
        if (datos == null) return new DatosGuardado();
        // Older or hand-edited files may lack a field.
        if (datos.luciernagas == null) datos.luciernagas = new List<string>();
        if (datos.nivelesCompletados == null) datos.nivelesCompletados = new List<string>();
        if (datos.ajustes == null) datos.ajustes = new DatosGuardado.Ajustes();
        return datos;
    }
}
