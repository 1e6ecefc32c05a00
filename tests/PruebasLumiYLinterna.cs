using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using Xunit;

/// <summary>
/// Lumi sigue la luz, el susto de las zarzas, Lumi atrapada, la linterna y los sensores de luz
/// (trabajos 1 a 5), y las reglas de la ruta A* y de la caja girada de Obstaculo.
/// </summary>
public class PruebasLumiYLinterna : Escena
{
    private const float Dt = 1f / 60f;

    // --- Ayudas locales --------------------------------------------------------------------

    /// <summary>El ratón apunta a ese punto del mundo (en píxeles de pantalla, como el real).</summary>
    private static void Apuntar(Vector2 punto) => Mouse.current.position.Poner((Vector2)Camera.main.WorldToScreenPoint(punto));

    /// <summary>Cámara, entrada y linterna ya apuntada a <paramref name="apunte"/>, como una escena.</summary>
    private static HazDeLuz Linterna(Vector2 apunte, params Type[] extras)
    {
        CrearCamara();
        Crear("Entrada", Vector2.zero, typeof(EntradaJoyCon));
        Apuntar(apunte);
        return Crear("Haz", apunte, new[] { typeof(HazDeLuz) }.Concat(extras).ToArray()).GetComponent<HazDeLuz>();
    }

    private static ComportamientoLumi CrearLumi(Vector2 posicion, Action<ComportamientoLumi> configurar = null)
    {
        return Crear("Lumi", posicion, g => configurar?.Invoke(g.GetComponent<ComportamientoLumi>()),
            typeof(SpriteRenderer), typeof(ComportamientoLumi)).GetComponent<ComportamientoLumi>();
    }

    /// <summary>Veces que sonó ese clip por la fuente del objeto oculto de GestorAudio.</summary>
    private static int Sonidos(string clip)
    {
        GameObject gestor = GameObject.Find("GestorAudio");
        return gestor == null ? 0 : gestor.GetComponent<AudioSource>().Disparos.Count(d => d.clip.name == clip);
    }

    private static void Cerca(Vector2 esperado, Vector2 real, float tolerancia)
    {
        Assert.True(Vector2.Distance(esperado, real) <= tolerancia, $"esperado {esperado}, real {real}");
    }

    // --- Trabajos ----------------------------------------------------------------------------

    [Fact]
    public void LumiRodeaElMuroHastaLaLuzYLuegoDerivaDondeParo()
    {
        HazDeLuz haz = Linterna(new Vector2(6f, 0f));
        Crear("Muro", Vector2.zero, g =>
        {
            var o = g.GetComponent<Obstaculo>();
            o.forma = Obstaculo.Forma.Caja;
            o.tamano = new Vector2(1f, 6f);
        }, typeof(Obstaculo));
        ComportamientoLumi lumi = CrearLumi(new Vector2(-6f, 0f));

        float rapidezCerca = 0f;
        for (int i = 0; i < 480; i++)
        {
            Vector2 antes = lumi.transform.position;
            Motor.Paso(Dt);
            Vector2 p = lumi.transform.position;
            Assert.False(Obstaculo.PuntoBloqueado(p), $"Lumi dentro del muro en {p}");
            // En pantalla: 8.89 x 5 de semiencuadre menos margenPantalla.
            Assert.InRange(p.x, -8.6f, 8.6f);
            Assert.InRange(p.y, -4.71f, 4.71f);
            if (Vector2.Distance(p, haz.PuntoFoco) < lumi.radioLlegada * 0.5f)
                rapidezCerca = Mathf.Max(rapidezCerca, (p - antes).magnitude / Dt);
        }
        Cerca(haz.PuntoFoco, lumi.transform.position, 0.05f);
        // Arrival: dentro de medio radio de llegada va bastante por debajo de la máxima.
        Assert.InRange(rapidezCerca, 0.01f, lumi.velocidadMaxima * 0.75f);

        // Luz apagada (entrada bloqueada): deriva cerca del punto donde se detuvo.
        EntradaJoyCon.Bloqueada = true;
        Vector2 parada = lumi.transform.position;
        float maxDeriva = 0f;
        for (int i = 0; i < 180; i++)
        {
            Motor.Paso(Dt);
            float d = Vector2.Distance(parada, lumi.transform.position);
            // Cada eje deriva como mucho amplitudReposo: a lo sumo √2 · 0.2 en diagonal.
            Assert.True(d <= lumi.amplitudReposo * 1.5f, $"se alejó {d}");
            maxDeriva = Mathf.Max(maxDeriva, d);
        }
        Assert.False(haz.Encendido);
        Assert.True(maxDeriva > 0.02f, "no deriva");
    }

    [Fact]
    public void ZarzaAsustaALumiYLaDevuelveAlUltimoPuntoSeguro()
    {
        CrearCamara();
        Gamepad mando = InputSystem.AddDevice<Gamepad>();
        Crear("Entrada", Vector2.zero, typeof(EntradaJoyCon));
        Crear("Haz", new Vector2(4f, 0f), typeof(HazDeLuz));   // la palanca quieta deja el haz ahí
        Crear("Zarza", Vector2.zero, typeof(ZonaSusto));        // radio 1
        ComportamientoLumi lumi = CrearLumi(new Vector2(-5f, 0f), l => l.esquivarObstaculos = false);

        for (int i = 0; i < 300 && Sonidos("Pinchazo") == 0; i++) Motor.Paso(Dt);
        Assert.Equal(1, Sonidos("Pinchazo"));
        Assert.InRange(((Vector2)lumi.transform.position).magnitude, 0.9f, 1.0001f);
        Assert.True(mando.VelocidadAlta > 0f, "sin vibración");

        Segundos(0.3f);
        // Parpadeo rojo y vuelta al último punto a más de radio + margenPuntoSeguro (1.9) de la zarza.
        Assert.True(lumi.GetComponent<SpriteRenderer>().sharedMaterial.color.g < 0.8f, "sin parpadeo rojo");
        Vector2 seguro = lumi.transform.position;
        Assert.InRange(seguro.magnitude, 1.9f, 2.05f);
        // Durante el susto no persigue la luz.
        Segundos(0.25f);
        Cerca(seguro, lumi.transform.position, 0.001f);
    }

    [Fact]
    public void LumiRodeaLaZarzaHastaLaLuzSinPincharseNiQuedarseQuieta()
    {
        HazDeLuz haz = Linterna(new Vector2(4f, 0f));
        Crear("Zarza", Vector2.zero, g => g.GetComponent<ZonaSusto>().radio = 1.2f, typeof(ZonaSusto));
        ComportamientoLumi lumi = CrearLumi(new Vector2(-6f, 0f));
        // Otra pegada a la zarza, dentro de ambos márgenes (como tras derivar en reposo), también sale.
        ComportamientoLumi pegada = CrearLumi(new Vector2(-1.25f, 0f));

        Segundos(8f);
        Assert.Equal(0, Sonidos("Pinchazo"));
        Cerca(haz.PuntoFoco, lumi.transform.position, 0.05f);
        Cerca(haz.PuntoFoco, pegada.transform.position, 0.05f);
    }

    [Fact]
    public void LumiAtrapadaMuestraElAvisoYPideSocorro()
    {
        ComportamientoLumi lumi = CrearLumi(new Vector2(2f, 1f), l => l.intervaloSocorro = 1f);
        Segundos(0.2f);
        Assert.False(lumi.Atrapada);
        Assert.Null(GameObject.Find("AvisoAtrapada"));

        GameObject piedra = Crear("Piedra", new Vector2(2f, 1f), typeof(Obstaculo));
        Segundos(2.5f);
        Assert.True(lumi.Atrapada);
        GameObject aviso = GameObject.Find("AvisoAtrapada");
        Assert.NotNull(aviso);
        var sr = aviso.GetComponent<SpriteRenderer>();
        Assert.Equal("Exclamacion", sr.sprite.name);
        Assert.Equal(1f, sr.color.a, 3);
        Assert.True(aviso.transform.position.y > lumi.transform.position.y + 0.7f, "el aviso no va sobre la cabeza");
        // Socorro al quedar atrapada y luego cada intervaloSocorro (t ≈ 0.2, 1.2, 2.2).
        Assert.Equal(3, Sonidos("Socorro"));

        UnityEngine.Object.Destroy(piedra);
        Segundos(1.5f);
        Assert.False(lumi.Atrapada);
        Assert.Null(GameObject.Find("AvisoAtrapada"));
        Assert.Equal(3, Sonidos("Socorro"));
    }

    [Fact]
    public void LinternaApuntaConcentraCargaYSeApagaSinEntrada()
    {
        HazDeLuz haz = Linterna(new Vector2(3f, 1f), typeof(LuzHaz2D));
        Light2D luz = haz.GetComponent<Light2D>();
        GameObject polen = Crear("Polen", Vector2.zero, g => g.transform.SetParent(haz.transform, false), typeof(PolenDelHaz));
        SpriteRenderer[] motas = polen.GetComponentsInChildren<SpriteRenderer>();
        var cerca = Crear("Cerca", new Vector2(3f, 1f), typeof(LightSensitive)).GetComponent<LightSensitive>();
        var lejos = Crear("Lejos", new Vector2(4.6f, 1f), typeof(LightSensitive)).GetComponent<LightSensitive>();

        Segundos(0.5f);
        Assert.True(haz.Encendido);
        Cerca(new Vector2(3f, 1f), haz.PuntoFoco, 0.001f);
        // Haz amplio por defecto: radio 2.5, los dos sensores dentro cargan.
        Assert.Equal(2.5f, haz.RadioActual, 3);
        Assert.True(cerca.IluminadoAhora && lejos.IluminadoAhora);
        Assert.True(luz.enabled);
        Assert.Equal(2.5f * 1.15f, luz.pointLightOuterRadius, 3);
        Assert.Equal(0.85f, luz.intensity, 3);
        Assert.Contains(motas, m => m.color.a > 0f);

        // Concentrar (botón derecho): radio 1.2, el sensor a 1.6 queda fuera.
        Mouse.current.rightButton.Pulsar();
        Segundos(1f);
        Assert.Equal(1.2f, haz.RadioActual, 2);
        Assert.True(cerca.IluminadoAhora);
        Assert.False(lejos.IluminadoAhora);
        Assert.Equal(1.6f, luz.intensity, 2);
        Assert.Equal(1.2f * 1.15f, luz.pointLightOuterRadius, 2);

        // El haz, su luz y el polen siguen al nuevo apunte.
        Apuntar(new Vector2(-4f, -2f));
        Segundos(1f);
        Cerca(new Vector2(-4f, -2f), haz.PuntoFoco, 0.01f);
        Cerca(haz.PuntoFoco, luz.transform.position, 0.001f);
        Assert.All(motas, m => Assert.True(Vector2.Distance(m.transform.position, haz.PuntoFoco) <= 1.2f));
        Assert.False(cerca.IluminadoAhora);

        // Sin ratón, teclado ni mando: la linterna se apaga y con ella la luz y el polen.
        InputSystem.RemoveDevice(Mouse.current);
        InputSystem.RemoveDevice(Keyboard.current);
        Segundos(0.5f);
        Assert.False(haz.Encendido);
        Assert.False(luz.enabled);
        Assert.All(motas, m => Assert.Equal(0f, m.color.a));
    }

    [Fact]
    public void SensorCargaSegunLaIntensidadYElFragmentoSeRevela()
    {
        int activaciones = 0, desactivaciones = 0;
        HazDeLuz haz = Linterna(new Vector2(2f, 0f));
        var sensor = Crear("Sensor", new Vector2(2f, 0f), g =>
        {
            var s = g.GetComponent<LightSensitive>();
            s.permanente = false;
            s.alActivar.AddListener(() => activaciones++);
            s.alDesactivar.AddListener(() => desactivaciones++);
        }, typeof(LightSensitive)).GetComponent<LightSensitive>();
        var fragmento = Crear("Telarana", new Vector2(2f, 0f), typeof(SpriteRenderer), typeof(LightRevealable)).GetComponent<SpriteRenderer>();
        Assert.Equal(0.04f, fragmento.color.a, 3);

        // Haz amplio en el centro: intensidad 0.5 ⇒ en 1 s la mitad de tiempoActivacion (1 s).
        Segundos(1f);
        Assert.InRange(sensor.Exposicion01, 0.45f, 0.55f);
        Assert.False(sensor.Activado);
        Assert.True(fragmento.color.a > 0.6f, "el fragmento no se revela");

        // Sin luz decae, y el fragmento vuelve a ocultarse.
        Apuntar(new Vector2(-6f, -3f));
        Segundos(0.6f);
        Assert.Equal(0f, sensor.Exposicion01);
        Assert.True(fragmento.color.a < 0.1f, "el fragmento no se oculta");

        Apuntar(new Vector2(2f, 0f));
        Segundos(2.5f);
        Assert.True(sensor.Activado);
        Assert.Equal((1, 0), (activaciones, desactivaciones));

        // No permanente: al irse la luz se desactiva.
        Apuntar(new Vector2(-6f, -3f));
        Segundos(0.2f);
        Assert.False(sensor.Activado);
        Assert.Equal((1, 1), (activaciones, desactivaciones));
    }

    // --- Reglas ------------------------------------------------------------------------------

    /// <summary>Rejilla 7x7 de celdas de 1 con centros en los enteros -3..3; muro en x = 0 desde y = <paramref name="muroDesde"/>.</summary>
    private static RejillaNavegacion Rejilla(float muroDesde, out Func<Vector2, bool> bloqueada)
    {
        Func<Vector2, bool> b = p => Mathf.Abs(p.x) < 0.5f && p.y >= muroDesde;
        bloqueada = b;
        var rejilla = new RejillaNavegacion();
        rejilla.Construir(Vector2.zero, 3.5f, 3.5f, 1f, b);
        return rejilla;
    }

    [Fact]
    public void RutaAEstrellaRodeaLasCeldasBloqueadas()
    {
        RejillaNavegacion rejilla = Rejilla(-2f, out var bloqueada);   // hueco solo en la fila y = -3
        List<Vector2> ruta = rejilla.Ruta(new Vector2(-2f, 2f), new Vector2(2.2f, 2.1f));
        Assert.NotNull(ruta);
        Assert.All(ruta, p => Assert.False(bloqueada(p), $"ruta por celda bloqueada {p}"));
        for (int i = 1; i < ruta.Count - 1; i++) Assert.True(Vector2.Distance(ruta[i - 1], ruta[i]) < 1.5f, "salto en la ruta");
        Assert.Contains(ruta, p => p.y < -2.5f);
        Assert.Equal(new Vector2(2.2f, 2.1f), ruta[ruta.Count - 1]);

        // Meta en celda bloqueada: termina en el centro de la celda libre más cercana.
        ruta = rejilla.Ruta(new Vector2(-2f, 2f), new Vector2(0.2f, 2.3f));
        Vector2 fin = ruta[ruta.Count - 1];
        Assert.False(bloqueada(fin));
        Assert.Equal(new Vector2(MathF.Round(fin.x), MathF.Round(fin.y)), fin);
        Assert.True(Mathf.Abs(fin.x) <= 1f && Mathf.Abs(fin.y - 2f) <= 1f, $"no es vecina: {fin}");

        // Muro de arriba abajo: no hay camino.
        Assert.Null(Rejilla(-10f, out _).Ruta(new Vector2(-2f, 2f), new Vector2(2f, 2f)));
    }

    [Fact]
    public void CajaGiradaBloqueaSegunSuGiroYSuMargen()
    {
        Crear("Muro", Vector2.zero, g =>
        {
            var o = g.GetComponent<Obstaculo>();
            o.forma = Obstaculo.Forma.Caja;
            o.tamano = new Vector2(4f, 1f);
            g.transform.rotation = Quaternion.Euler(0f, 0f, 45f);
        }, typeof(Obstaculo));

        Assert.True(Obstaculo.PuntoBloqueado(new Vector2(1f, 1f)));        // sobre el eje largo girado
        Assert.False(Obstaculo.PuntoBloqueado(new Vector2(1f, -1f)));      // dentro si girase al revés
        Assert.False(Obstaculo.PuntoBloqueado(new Vector2(1.8f, 0.4f)));   // esquina de la caja sin girar
        Assert.True(Obstaculo.PuntoBloqueado(new Vector2(1.8f, 0.4f), 0.6f));
    }
}
