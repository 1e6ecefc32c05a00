using System;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Rendering.Universal;

// Arranque de ejemplo: hace la parte del motor (la escena de un nivel pequeño, con las clases reales
// unidas como las tendría una escena) y mueve el ratón sobre cada cristal y luego hasta la flor.
public static class Program
{
    static Cristal _a, _b;
    static Vector2 _puntoA = new Vector2(-3f, 2f), _puntoB = new Vector2(2f, -2f), _puntoFlor = new Vector2(6f, 1f);

    public static void Main()
    {
        SistemaGuardado.Proveedor = new ProveedorArchivo(Path.Combine(Path.GetTempPath(), "lumi_ejemplo.json"));
        File.Delete(((ProveedorArchivo)SistemaGuardado.Proveedor).Ruta);
        Motor.Reiniciar();
        Motor.AgregarEscena("Nivel1", ConstruirNivel1);
        Motor.AgregarEscena("Nivel2", () => new GameObject("Camara", typeof(Camera)).tag = "MainCamera");
        SceneManager.LoadScene(0);
        Motor.Paso();

        Mouse raton = Mouse.current;
        for (int frame = 1; frame <= 60 * 22; frame++)
        {
            float t = frame / 60f;
            // El ratón: primero sobre el cristal A, luego sobre el B, y por fin sobre la flor.
            Vector2 objetivo = t < 6f ? _puntoA : t < 12f ? _puntoB : _puntoFlor;
            if (Camera.main != null) raton.position.Poner(Camera.main.WorldToScreenPoint(objetivo));
            Motor.Paso();
            if (frame % 60 == 0) Informe(t);
        }
    }

    static void Informe(float t)
    {
        string escena = SceneManager.GetActiveScene().name;
        if (escena != "Nivel1")
        {
            Console.WriteLine($"t={t,4:F0}s  escena cargada: {escena}  nivel 1 completado en el guardado: {SistemaGuardado.Datos.nivelesCompletados.Contains("Nivel1")}");
            return;
        }
        var lumi = UnityEngine.Object.FindFirstObjectByType<ComportamientoLumi>();
        Text luci = GameObject.Find("Texto")?.GetComponent<Text>(), flores = GameObject.Find("TextoFlores")?.GetComponent<Text>();
        var flor = UnityEngine.Object.FindFirstObjectByType<FlorHogar>();
        Console.WriteLine($"t={t,4:F0}s  haz {HazDeLuz.Instancia.PuntoFoco}  Lumi {(Vector2)lumi.transform.position}  " +
            $"cristales {_a.Estado}/{_b.Estado}  HUD luciérnagas {luci?.text} flores {flores?.text}  nivel completado {flor.NivelCompletado}");
    }

    static void ConstruirNivel1()
    {
        var camara = new GameObject("Main Camera");
        camara.SetActive(false);
        camara.tag = "MainCamera";
        camara.transform.position = new Vector3(0f, 0f, -10f);
        camara.AddComponent<Camera>().orthographicSize = 5f;
        camara.AddComponent<SeguirCamara>();

        new GameObject("Entrada", typeof(EntradaJoyCon));

        var haz = new GameObject("HazDeLuz", typeof(HazDeLuz));
        haz.AddComponent<Light2D>();
        haz.AddComponent<LuzHaz2D>();

        var lumi = new GameObject("Lumi");
        lumi.transform.position = new Vector3(-6f, 0f, 0f);
        lumi.AddComponent<ComportamientoLumi>();
        lumi.AddComponent<AnimacionLumi>();

        new GameObject("ResolutorNivel", typeof(ResolutorNivel));
        _a = CrearCristal("CristalA", _puntoA, 0);
        _b = CrearCristal("CristalB", _puntoB, 1);

        var luciernaga = new GameObject("Luciernaga");
        luciernaga.transform.position = new Vector3(-0.5f, 0f, 0f);
        luciernaga.AddComponent<LuciernagaEscondida>();

        var flor = new GameObject("FlorHogar", typeof(FlorHogar));
        flor.transform.position = _puntoFlor;

        new GameObject("HUD", typeof(ContadorLuciernagas));
        new GameObject("Transicion", typeof(TransicionNivel));
        camara.SetActive(true);
    }

    static Cristal CrearCristal(string nombre, Vector2 pos, int orden)
    {
        var go = new GameObject(nombre);
        go.transform.position = pos;
        var cristal = go.AddComponent<Cristal>();
        cristal.indiceOrden = orden;
        var glow = new GameObject("Glow");
        glow.transform.SetParent(go.transform, false);
        glow.AddComponent<GlowCristal>();
        return cristal;
    }
}
