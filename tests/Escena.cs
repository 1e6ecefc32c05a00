using System;
using System.IO;
using UnityEngine;
using Xunit;

// El motor simulado es estático: las pruebas no pueden correr en paralelo.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base de las pruebas: un motor nuevo con una escena activa, el guardado en un archivo temporal y
/// sin mandos Joy-Con (lista simulada vacía), como un PC con ratón y teclado.
/// </summary>
public abstract class Escena : IDisposable
{
    protected readonly string Carpeta = Path.Combine(Path.GetTempPath(), "lumi_pruebas_" + Guid.NewGuid().ToString("N"));
    protected readonly ParJoyConSimulado JoyCons = new ParJoyConSimulado();

    protected Escena(string nombreEscena = "Nivel1")
    {
        SistemaGuardado.Proveedor = new ProveedorArchivo(Path.Combine(Carpeta, "guardado.json"));
        JoyConPC.Dispositivos = JoyCons;
        EntradaJoyCon.Bloqueada = false;
        Motor.Reiniciar(nombreEscena);
    }

    public void Dispose()
    {
        Motor.Reiniciar();
        if (Directory.Exists(Carpeta)) Directory.Delete(Carpeta, true);
    }

    /// <summary>
    /// Objeto de escena: se crea inactivo, se le añaden los componentes, <paramref name="configurar"/>
    /// pone sus campos (como el Inspector) y entonces se activa (Awake/OnEnable).
    /// </summary>
    protected static GameObject Crear(string nombre, Vector2 posicion, Action<GameObject> configurar, params Type[] componentes)
    {
        var go = new GameObject(nombre);
        go.SetActive(false);
        go.transform.position = posicion;
        foreach (Type t in componentes) go.AddComponent(t);
        configurar?.Invoke(go);
        go.SetActive(true);
        return go;
    }

    protected static GameObject Crear(string nombre, Vector2 posicion, params Type[] componentes) => Crear(nombre, posicion, null, componentes);

    /// <summary>Cámara principal ortográfica (tamaño 5) en (0, 0, -10).</summary>
    protected static Camera CrearCamara()
    {
        var go = Crear("Main Camera", Vector2.zero, g => { g.tag = "MainCamera"; g.transform.position = new Vector3(0f, 0f, -10f); }, typeof(Camera));
        return go.GetComponent<Camera>();
    }

    protected static void Segundos(float s) => Motor.Avanzar(s);
}
