/*
 * Checks the wind system and everything it touches (fog, tide, destructibles, leaves), the cameras
 * that follow it, cinema mode and ambient animation, each test building a small scene with
 * `Crear`. Input is driven by pressing and releasing keys or placing the mouse, then advancing the
 * engine with `Motor.Paso` or `Segundos` before asserting on densities, break states, scales and
 * camera positions. The helpers create the camera and input before the wind manager, whose
 * position sets where the wind cursor starts. Keyboard, mouse and `Time.timeScale` are global
 * state that the tests change.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using Xunit;

/// <summary>
/// El viento y lo que toca (niebla, marea, destructibles, hojas), las cámaras que lo siguen,
/// el modo cine y la animación ambiente.
/// </summary>
public class PruebasVientoYNiebla : Escena
{
    /// <summary>
    /// About 8.889 world units. `Apuntar` uses it to turn world x into pixels, and the assertions
    /// use it to derive positions, e.g. 0.35 × 8.889 ≈ 3.11 for the cursor after half a second of
    /// arrow key.
    /// </summary>
    const float MediaPantalla = 5f * 16f / 9f;   // mitad del ancho visible (tamaño 5, 1920x1080)

    /// <summary>
    /// Reads `Keyboard.current` on every access instead of caching it, so it always returns the
    /// device that is current at that moment.
    /// </summary>
    static Keyboard Teclado => Keyboard.current;

    /// <summary>
    /// 8x8 texture at 8 pixels per unit with a centred pivot gives a sprite one world unit wide.
    /// Each call makes a new object, so the four frames in the animation test count as four
    /// distinct sprites in the `HashSet`.
    /// </summary>
    static Sprite Sprite8() => Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f), 8f);

    /// <summary>Cámara, entrada y gestor de viento con el cursor empezando en <paramref name="cursor"/>.</summary>
    static SistemaViento Viento(Vector2 cursor)
    {
        // The camera and the input object come first, so the wind manager created last finds both.
        CrearCamara();
        Crear("Entrada", Vector2.zero, typeof(EntradaJoyCon));
        return Crear("GestorViento", cursor, typeof(SistemaViento)).GetComponent<SistemaViento>();
    }

    /// <summary>
    /// The release is not followed by a step, so anything that happens only on release shows up on
    /// the next frame the caller runs.
    /// </summary>
    static void Mantener(KeyControl tecla, float segundos)
    {
        tecla.Pulsar();
        Segundos(segundos);
        tecla.Soltar();
    }

    /// <summary>
    /// The space key is held for exactly one step, so this fires a single puff. The release is left
    /// for the next step.
    /// </summary>
    static void Puff()
    {
        Teclado.spaceKey.Pulsar();
        Motor.Paso();
        Teclado.spaceKey.Soltar();
    }

    /// <summary>
    /// `SetParent` with `true` keeps the world position, so the circle stays where it was placed
    /// whether or not it has a field. With a null field it stays at the root.
    /// </summary>
    static CirculoNiebla Niebla(Vector2 pos, Transform campo = null) =>
        Crear("Niebla", pos, g => g.transform.SetParent(campo, true), typeof(CirculoNiebla)).GetComponent<CirculoNiebla>();

    /// <summary>
    /// Builds a `Destructible` with a `LightSensitive` beside it. It takes its hit points, its
    /// damage per second under sustain and whether it can break only while lit.
    /// </summary>
    static Destructible Rompible(Vector2 pos, int vida, float danoSustain, bool soloConLuz = false) =>
        Crear("Puerta", pos, g =>
        {
            var d = g.GetComponent<Destructible>();
            d.puntosVida = vida;
            d.danoSustainPorSegundo = danoSustain;
            d.soloSeRompeIluminada = soloConLuz;
        }, typeof(LightSensitive), typeof(Destructible)).GetComponent<Destructible>();

    /// <summary>El ratón sobre un punto del mundo (cámara en el origen).</summary>
    static void Apuntar(Vector2 mundo, Vector2 delta = default)
    {
        // Maps world to 1920x1080 pixels for a camera at the origin. World x = 0 gives pixel 960,
        // and MediaPantalla × 0.98 gives (0.98 + 1) × 960 ≈ 1900.8. The delta defaults to zero, so
        // the mouse reports no motion unless the caller passes one.
        Mouse.current.position.Poner(new Vector2((mundo.x / MediaPantalla + 1f) * 960f, (mundo.y / 5f + 1f) * 540f));
        Mouse.current.delta.Poner(delta);
    }

    /// <summary>
    /// Lumi's behaviour is disabled, so it only moves when a test sets its transform.
    /// </summary>
    static GameObject LumiQuieta(Vector2 pos) =>
        Crear("Lumi", pos, g => g.GetComponent<ComportamientoLumi>().enabled = false, typeof(ComportamientoLumi));

    // ---------------------------------------------------------------- trabajos

    [Fact]
    public void ElCursorDeVientoSigueLasFlechasYSoplaDrenaYRompeLoCercano()
    {
        var viento = Viento(Vector2.zero);
        var ind = Crear("IndicadorViento", Vector2.zero, typeof(IndicadorViento)).transform;
        Segundos(0.1f);
        Mantener(Teclado.rightArrowKey, 0.5f);
        Vector2 p = viento.PosicionViento;
        Assert.Equal(0.35f * MediaPantalla, p.x, 0.01f);
        Assert.Equal(0f, p.y, 0.001f);
        Assert.Equal(p, (Vector2)ind.position);
        Assert.True(ind.Find("Anillo").gameObject.activeSelf);
        var luz = ind.GetComponentInChildren<Light2D>();
        Assert.True(luz.enabled);
        Assert.Contains(GameObject.Find("EstelaViento").GetComponentsInChildren<SpriteRenderer>(), s => s.color.a > 0f);

        // Distances are measured from the cursor: 0.5, 1.8, 4 and 1 units. Which objects each wind
        // action reaches depends on these distances.
        var cerca = Niebla(p + new Vector2(0.5f, 0f));   // dentro de radioBrisa (1)
        var lejos = Niebla(p + new Vector2(0f, 1.8f));   // solo dentro de radioAccion (2.5)
        var fuera = Niebla(p + new Vector2(4f, 0f));
        // The door has 1 point and no sustain damage. The bush has 2 points and takes 6 per second
        // under sustain.
        var puerta = Rompible(p + new Vector2(-1f, 0f), 1, 0f);
        var zarzal = Rompible(p + new Vector2(0f, -1f), 2, 6f);
        var hoja = Crear("Hoja", p + new Vector2(1f, 0f), typeof(HojaViento)).GetComponent<Rigidbody2D>();

        Teclado.leftCtrlKey.Pulsar();
        Segundos(0.25f);
        Assert.True(ind.Find("MotasBrisa").gameObject.activeSelf);
        Teclado.leftCtrlKey.Soltar();
        // The extra step lets the release of Ctrl take effect before the breeze motes are checked.
        Motor.Paso();
        Assert.False(ind.Find("MotasBrisa").gameObject.activeSelf);
        // After 0.25 s of breeze, only the circle at 0.5 has lost density (1 → 0.75). The one at
        // 1.8 is untouched.
        Assert.Equal(0.75f, cerca.Densidad, 0.01f);
        Assert.Equal(1f, lejos.Densidad);

        Puff();
        // The puff takes 0.7 from both reached circles: 0.75 → 0.05 and 1 → 0.3. The circle at 4
        // keeps 1. The 1-point door breaks, but the 2-point bush does not.
        Assert.Equal(0.05f, cerca.Densidad, 0.01f);
        Assert.Equal(0.3f, lejos.Densidad, 0.001f);
        Assert.Equal(1f, fuera.Densidad);
        Assert.True(puerta.Rota);
        Assert.False(zarzal.Rota);
        Assert.True(hoja.linearVelocity.x > 4f);
        Assert.True(ind.Find("Anillo").localScale.x > 1.5f);   // destello del puff
        Segundos(0.35f);

        Teclado.leftShiftKey.Pulsar();
        Segundos(0.1f);
        Assert.Equal(0.6f + 0.5f, luz.intensity, 0.001f);
        // The far circle drains at 1.6 per second under sustain: 0.3 − 0.16 = 0.14 after 0.1 s.
        Assert.Equal(0.3f - 1.6f * 0.1f, lejos.Densidad, 0.01f);
        // The bush has survived the puff. At 6 per second it still stands after 0.1 s of sustain
        // (0.6 damage), and it has fallen by 0.2 s (1.2).
        Assert.False(zarzal.Rota);
        Segundos(0.1f);
        Teclado.leftShiftKey.Soltar();
        Assert.True(zarzal.Rota);
        Assert.Equal(1f, fuera.Densidad);
    }

    [Fact]
    public void ElCampoDeHojasSueltaHojasAlDispersarseYVuelveACerrarse()
    {
        var punto = new Vector2(2f, 1f);
        Viento(punto);
        var campo = Crear("Hojarasca", punto, g => g.GetComponent<CampoNiebla>().apagaFlores = false, typeof(CampoNiebla));
        var circulo = Niebla(punto, campo.transform);
        Crear("HojasAlSoplar", Vector2.zero, g => g.GetComponent<HojasAlSoplar>().sprites = new[] { Sprite8() }, typeof(HojasAlSoplar));
        Segundos(0.1f);
        // The field counts as blocking at its centre before anything is blown.
        Assert.True(CampoNiebla.PuntoBloqueado(punto));

        Puff();
        // One puff takes the circle from 1 to 0.3, which unblocks the point and starts the leaf
        // spawner.
        Assert.Equal(0.3f, circulo.Densidad, 0.001f);
        Assert.False(CampoNiebla.PuntoBloqueado(punto));
        var hojas = Object.FindObjectsByType<HojaRevoloteo>(FindObjectsSortMode.None);
        // Only 4 of the 12 leaves (0.7 × 18) may appear in the frame of the puff.
        Assert.Equal(4, hojas.Length);   // 0.7 × 18 = 12 hojas, con el tope de 4 por frame

        // At 2.3 s every remaining leaf has started to fade. By 3 s none are left.
        Segundos(2.3f);
        Assert.All(Object.FindObjectsByType<HojaRevoloteo>(FindObjectsSortMode.None),
            h => Assert.True(h.GetComponent<SpriteRenderer>().color.a < 1f));
        Segundos(0.7f);
        Assert.Empty(Object.FindObjectsByType<HojaRevoloteo>(FindObjectsSortMode.None));
        // 0.3 + 0.15 × 1.5 = 0.525 is blocking again.
        Assert.True(CampoNiebla.PuntoBloqueado(punto));   // regeneró: 0.3 + 0.15 × 1.5 s
    }

    [Fact]
    public void LaMareaSubeSeHundeConElSustainHaciaAbajoYSeDisuelveAlCompletar()
    {
        Viento(new Vector2(0f, -4f));
        var resolutor = Crear("Resolutor", Vector2.zero, typeof(ResolutorNivel)).GetComponent<ResolutorNivel>();
        var cristal = Crear("Cristal", new Vector2(10f, 10f), typeof(Cristal)).GetComponent<Cristal>();
        var marea = Crear("Marea", Vector2.zero, g =>
        {
            g.GetComponent<NieblaOscilante>().spriteEstallido = Sprite8();
            foreach (float x in new[] { -4f, 0f, 4f }) Niebla(new Vector2(x, 0f), g.transform);
        }, typeof(CampoNiebla), typeof(NieblaOscilante));
        // `GetComponentsInChildren` follows hierarchy order, here creation order, so c[1] is the
        // circle at x = 0 under the cursor and c[0], c[2] are the sides.
        var c = marea.GetComponentsInChildren<CirculoNiebla>();

        Segundos(1f);
        // After a second of oscillation all three circles sit at y 0.9.
        Assert.All(c, n => Assert.Equal(0.9f, n.transform.position.y, 0.01f));
        Teclado.leftShiftKey.Pulsar();
        Mantener(Teclado.downArrowKey, 0.5f);
        Teclado.leftShiftKey.Soltar();
        // Sustain while holding down sinks only the middle circle, nearest the cursor at x = 0, to
        // y 0. The side circles stay near 1.35.
        Assert.Equal(0f, c[1].transform.position.y, 0.01f);
        Assert.Equal(1.35f, c[0].transform.position.y, 0.05f);
        Assert.Equal(1.35f, c[2].transform.position.y, 0.05f);

        // Completing the level dissolves the tide starting from the sunk circle. Exactly one burst
        // effect exists at first. After 3 s all densities are zero, the tide object is inactive
        // and the bursts are gone.
        resolutor.IntentarActivar(cristal);
        Segundos(0.05f);
        Assert.True(c[1].Densidad < 1f);
        Assert.Equal(1f, c[0].Densidad);
        Assert.Equal(1f, c[2].Densidad);
        Assert.Single(Object.FindObjectsByType<EstallidoNiebla>(FindObjectsSortMode.None));
        Segundos(3f);
        Assert.All(c, n => Assert.Equal(0f, n.Densidad));
        Assert.False(marea.activeSelf);
        Assert.Empty(Object.FindObjectsByType<EstallidoNiebla>(FindObjectsSortMode.None));
    }

    [Fact]
    public void ElDestructibleAguantaUnPuffCaeConElSustainSeEncogeYDesaparece()
    {
        var punto = new Vector2(1f, 0f);
        Viento(punto);
        var d = Rompible(punto, 2, 5f);
        Segundos(0.1f);
        Puff();
        Assert.False(d.Rota);
        // A point one unit from the centre is still inside the blocking area.
        Assert.True(Destructible.PuntoBloqueado(punto + new Vector2(1f, 0f)));

        Mantener(Teclado.leftShiftKey, 0.1f);   // 5/s × 0.1 s = 0.5 de daño
        Assert.False(d.Rota);
        // A further 0.15 s brings sustain damage to 1.25 in total, enough to break it after the
        // puff. Once broken it stops blocking its centre.
        Mantener(Teclado.leftShiftKey, 0.15f);
        Assert.True(d.Rota);
        Assert.False(Destructible.PuntoBloqueado(punto));
        Segundos(0.2f);
        // It shrinks over time: after 0.2 s its scale is between 0.2 and 0.8. After 0.5 s it is
        // destroyed. The null check relies on Unity's overloaded equality for destroyed objects.
        Assert.InRange(d.transform.localScale.x, 0.2f, 0.8f);
        Segundos(0.3f);
        Assert.True(d == null);
    }

    [Fact]
    public void UnPuffLanzaLaHojaLejosDelCursorYElMuelleLaDevuelveACasa()
    {
        Viento(new Vector2(2f, 1f));
        // The cursor is one unit left of the leaf at the same height, so the puff pushes it along
        // +x only and y stays at 1.
        var casa = new Vector2(3f, 1f);
        var hoja = Crear("Hoja", casa, g => g.GetComponent<Rigidbody2D>().linearDamping = 1.5f, typeof(HojaViento)).transform;
        Segundos(0.1f);
        Puff();
        Segundos(0.5f);
        Assert.True(hoja.position.x > casa.x + 1f);
        Assert.Equal(casa.y, hoja.position.y, 0.01f);
        // With linear damping 1.5, six seconds are enough for the spring to bring it back within
        // 0.05 of home.
        Segundos(6f);
        Assert.True(Vector2.Distance(hoja.position, casa) < 0.05f);
    }

    [Fact]
    public void LaCamaraAvanzaConLaLuzEnElBordeSinDejarAtrasALumiNiSalirDelNivel()
    {
        var camara = Crear("Main Camera", Vector2.zero, g =>
        {
            g.tag = "MainCamera";
            g.transform.position = new Vector3(0f, 0f, -10f);
            g.GetComponent<SeguirCamara>().mitadNivel = 20f;
        }, typeof(Camera), typeof(SeguirCamara)).transform;
        Crear("Entrada", Vector2.zero, typeof(EntradaJoyCon));
        Crear("Haz", Vector2.zero, typeof(HazDeLuz));
        var lumi = LumiQuieta(Vector2.zero);
        // El jugador empuja el ratón contra el borde derecho en cada frame.
        void Empujar(float segundos)
        {
            // Runs segundos × 60 single steps. Each one puts the mouse at 98% of the right
            // half-width and reports a rightward delta of 5 pixels.
            for (int i = 0; i < segundos * 60f; i++) { Apuntar(new Vector2(MediaPantalla * 0.98f, 0f), new Vector2(5f, 0f)); Motor.Paso(); }
        }

        Empujar(4f);
        // Lumi stays at the origin, so the camera stops at 7.4 instead of following the light
        // further.
        Assert.Equal(7.4f, camara.position.x, 0.01f);   // holguraLumi
        // With time scale zero, moving Lumi to x 15 does not move the camera during the next
        // second. Time scale is restored before pushing again.
        Time.timeScale = 0f;
        lumi.transform.position = new Vector3(15f, 0f, 0f);
        Empujar(1f);
        Assert.Equal(7.4f, camara.position.x, 0.01f);
        Time.timeScale = 1f;
        Empujar(3f);
        // The camera stops at 20 − 8.889 − 0.1 ≈ 11.01, so the level's edge is never shown.
        Assert.Equal(20f - MediaPantalla - 0.1f, camara.position.x, 0.01f);   // borde del nivel
        Assert.Equal(0f, camara.position.y);
    }

    [Fact]
    public void LaCamaraVerticalSubeConElCursorDeVientoEnElBordeSuperior()
    {
        var camara = Crear("Main Camera", Vector2.zero, g =>
        {
            g.tag = "MainCamera";
            g.transform.position = new Vector3(0f, 0f, -10f);
            g.GetComponent<CamaraVertical>().mitadAltoNivel = 12f;
        }, typeof(Camera), typeof(CamaraVertical)).transform;
        Crear("Entrada", Vector2.zero, typeof(EntradaJoyCon));
        Crear("GestorViento", Vector2.zero, typeof(SistemaViento));
        Crear("Haz", Vector2.zero, typeof(HazDeLuz));
        var lumi = LumiQuieta(Vector2.zero);
        Apuntar(Vector2.zero);

        Segundos(1f);
        // With the cursor at the screen centre, the camera stays still.
        Assert.Equal(0f, camara.position.y);   // cursor en el centro: quieta
        Teclado.upArrowKey.Pulsar();
        Segundos(4f);
        // Lumi at y 0 holds the camera at 4 while the wind cursor pushes up.
        Assert.Equal(4f, camara.position.y, 0.01f);   // holguraLumi
        lumi.transform.position = new Vector3(0f, 10f, 0f);
        Segundos(3f);
        Teclado.upArrowKey.Soltar();
        // Once Lumi moves to y 10, the camera rises until 12 − 5 = 7, the level's top minus half
        // the visible height.
        Assert.Equal(12f - 5f, camara.position.y, 0.01f);   // borde del nivel
    }

    [Fact]
    public void F9OcultaElHudAcercaLaCamaraASiguiendoALumiYF9LoDevuelveTodo()
    {
        var camara = Crear("Main Camera", Vector2.zero, g =>
        {
            g.tag = "MainCamera";
            g.transform.position = new Vector3(0f, 0f, -10f);
        }, typeof(Camera), typeof(SeguirCamara));
        var cam = camara.GetComponent<Camera>();
        var seguir = camara.GetComponent<SeguirCamara>();
        LumiQuieta(new Vector2(3f, 2f));
        var hud = Crear("HUD", Vector2.zero, typeof(Canvas)).GetComponent<Canvas>();
        var apagado = Crear("Oculto", Vector2.zero, g => g.GetComponent<Canvas>().enabled = false, typeof(Canvas)).GetComponent<Canvas>();
        var mundo = Crear("Cartel", Vector2.zero, g => g.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace, typeof(Canvas)).GetComponent<Canvas>();
        Crear("Cine", Vector2.zero, typeof(ModoCine));
        Segundos(0.1f);
        Vector3 antes = camara.transform.position;

        // Holding F9 for 3 s turns off the screen HUD but leaves the world-space canvas on. It
        // also disables following, sets the size to 4.5 and moves to Lumi's x and to 0.45 of
        // Lumi's y.
        Mantener(Teclado.f9Key, 3f);
        Assert.False(hud.enabled);
        Assert.True(mundo.enabled);
        Assert.False(seguir.enabled);
        Assert.Equal(4.5f, cam.orthographicSize);
        Assert.Equal(3f, camara.transform.position.x, 0.05f);
        Assert.Equal(2f * 0.45f, camara.transform.position.y, 0.05f);

        // A second F9 re-enables only what was turned off: the canvas that was already disabled
        // stays disabled. The camera returns to size 5 and to its exact earlier position.
        Mantener(Teclado.f9Key, 0.1f);
        Assert.True(hud.enabled);
        Assert.False(apagado.enabled);
        Assert.True(seguir.enabled);
        Assert.Equal(5f, cam.orthographicSize);
        Assert.Equal(antes, camara.transform.position);
    }

    [Fact]
    public void ElPolenDerivaEnSuAreaLumiAleteaYSeInclinaYLosCristalesGiranYFlotan()
    {
        // Four separate sprites are used, so a changing frame is visible as a changed reference.
        var s = new[] { Sprite8(), Sprite8(), Sprite8(), Sprite8() };
        var polen = Crear("Polen", new Vector2(5f, 5f), g =>
        {
            var p = g.GetComponent<PolenAmbiental>();
            p.spriteMota = s[0];
            p.cantidad = 6;
            p.area = new Vector2(2.5f, 2f);
            p.brisa = new Vector2(1f, 0f);
            p.derivaAleatoria = 0f;
        }, typeof(PolenAmbiental)).GetComponentsInChildren<SpriteRenderer>();
        float[] x0 = polen.Select(m => m.transform.localPosition.x).ToArray();
        var lumi = Crear("Lumi", Vector2.zero, g => g.GetComponent<AnimacionLumi>().fotogramas = s, typeof(AnimacionLumi));
        var cristal = Crear("Cristal", new Vector2(-3f, 0f), g => g.GetComponent<AnimacionCristal>().fotogramas = s, typeof(AnimacionCristal));
        var srLumi = lumi.GetComponent<SpriteRenderer>();
        var vistos = new System.Collections.Generic.HashSet<Sprite>();
        float yMin = 0f, yMax = 0f;

        // Moves Lumi by velocidad/60 each step for 60 steps and counts sprite changes. It also
        // records the crystal's frames and the lowest and highest points it reaches.
        int Aleteos(float velocidad)
        {
            int cambios = 0;
            for (int i = 0; i < 60; i++)
            {
                Sprite antes = srLumi.sprite;
                lumi.transform.position += new Vector3(velocidad / 60f, 0f, 0f);
                Motor.Paso();
                if (srLumi.sprite != antes) cambios++;
                vistos.Add(cristal.GetComponent<SpriteRenderer>().sprite);
                yMin = Mathf.Min(yMin, cristal.transform.position.y);
                yMax = Mathf.Max(yMax, cristal.transform.position.y);
            }
            return cambios;
        }

        Assert.InRange(Aleteos(0f), 4, 6);   // aleteoQuieta 5/s
        Assert.InRange(Aleteos(3f), 18, 26);   // hacia aleteoVolando 26/s
        // A z angle between 346 and 347 degrees is a tilt of about −14° while moving right.
        Assert.InRange(lumi.transform.eulerAngles.z, 345.99f, 347f);   // inclinada unos -14° al ir a la derecha

        Assert.Equal(4, vistos.Count);
        // The crystal showed all four frames and bobbed between about −0.07 and 0.07.
        Assert.InRange(yMax, 0.05f, 0.0701f);
        Assert.InRange(yMin, -0.0701f, -0.05f);

        for (int i = 0; i < polen.Length; i++)
        {
            // With a breeze of 1 and no random drift, each mote moves Time.time units right and
            // wraps within the area width of 2.5. For example, x0 = 1 and t = 0.5 give 2.75 % 2.5
            // − 1.25 = −1.0. C# `%` keeps the dividend's sign, so this holds only while x0 + t +
            // 1.25 ≥ 0.
            float esperado = (x0[i] + Time.time + 1.25f) % 2.5f - 1.25f;
            Assert.Equal(esperado, polen[i].transform.localPosition.x, 0.001f);
        }

        var arbol = Crear("Arbol", Vector2.zero, g =>
        {
            g.GetComponent<SpriteRenderer>().sortingOrder = 2;
            var copa = new GameObject("Copa");
            copa.AddComponent<SpriteRenderer>().sortingOrder = 5;
            copa.transform.SetParent(g.transform);
            copa.SetActive(false);
            g.GetComponent<CapaVisual>().capa = 9;
        }, typeof(SpriteRenderer), typeof(CapaVisual));
        arbol.GetComponent<CapaVisual>().Aplicar();
        // The orders 2 and 5 are each raised by 4. That puts the highest at capa 9 and keeps their
        // gap. Passing `true` includes the inactive Copa.
        Assert.Equal(new[] { 6, 9 }, arbol.GetComponentsInChildren<SpriteRenderer>(true).Select(r => r.sortingOrder));
    }

    // ---------------------------------------------------------------- reglas

    [Fact]
    public void LaNieblaBloqueaDesdeElUmbralYRegeneraSoloTrasElRetardoHastaSuDensidadInicial()
    {
        // Every field starts at 0.75, blocks from 0.5, waits 1 s before regenerating and
        // regenerates at 0.5 per second.
        CirculoNiebla Campo(Vector2 pos, bool regenera)
        {
            var campo = Crear("Campo", pos, g =>
            {
                var c = g.GetComponent<CampoNiebla>();
                c.densidadInicial = 0.75f;
                c.umbralBloqueo = 0.5f;
                c.retardoRegeneracion = 1f;
                c.velocidadRegeneracion = 0.5f;
                c.regenera = regenera;
            }, typeof(CampoNiebla));
            return Niebla(pos, campo.transform);
        }
        var vuelve = Campo(Vector2.zero, true);
        var barrida = Campo(new Vector2(10f, 0f), false);
        // The short wait lets the fields set their initial density before it is checked.
        Segundos(0.1f);
        Assert.Equal(0.75f, vuelve.Densidad);

        vuelve.RecibirPuff(0.25f);
        barrida.RecibirPuff(0.25f);
        // 0.75 − 0.25 = 0.5 sits exactly on the threshold and still blocks inside the radius.
        Assert.True(vuelve.Bloquea(new Vector2(1f, 0f)));   // justo en el umbral
        Assert.True(CampoNiebla.PuntoBloqueado(new Vector2(1f, 0f)));
        Assert.False(vuelve.Bloquea(new Vector2(2f, 0f)));   // fuera del radio
        // Sustain of 0.01 leaves 0.49, below the threshold, so the point stops blocking.
        vuelve.RecibirSustain(0.01f);
        Assert.False(CampoNiebla.PuntoBloqueado(new Vector2(1f, 0f)));

        Segundos(0.9f);
        Assert.Equal(0.49f, vuelve.Densidad, 0.0001f);   // aún dentro del retardo
        Segundos(0.5f);
        // 0.4 s past the delay at 0.5 per second adds up to 0.2, so the density climbs above 0.55.
        Assert.True(vuelve.Densidad > 0.55f);
        Segundos(3f);
        Assert.Equal(0.75f, vuelve.Densidad);   // nunca por encima de la inicial
        // The non-regenerating field stays at 0.75 − 0.25.
        Assert.Equal(0.5f, barrida.Densidad);   // regenera desmarcado
    }

    [Fact]
    public void ElDestructibleQueSoloSeRompeConLuzSoloTiemblaALaSombraYConLuzCae()
    {
        var punto = new Vector2(2f, 0f);
        Viento(punto);
        Crear("Haz", Vector2.zero, typeof(HazDeLuz));
        var d = Rompible(punto, 2, 0.6f, soloConLuz: true);
        // The light points far from the door, so puffs here happen in the dark.
        Apuntar(new Vector2(-6f, 3f));
        Segundos(0.2f);

        Puff();
        Segundos(0.05f);
        // A puff in the dark only shakes the door: it leaves its position and comes back, without
        // breaking or unblocking.
        Assert.NotEqual(punto, (Vector2)d.transform.position);   // tiembla
        Segundos(0.4f);
        Puff();
        Segundos(0.4f);
        Assert.Equal(punto, (Vector2)d.transform.position);
        Assert.False(d.Rota);
        Assert.True(Destructible.PuntoBloqueado(punto));

        // Aiming at the door lights it. It takes the first lit puff without breaking and the
        // second breaks it.
        Apuntar(punto);
        Segundos(0.4f);
        Puff();
        Assert.False(d.Rota);   // la vida seguía entera: 2 puffs a oscuras no restaron
        Segundos(0.4f);
        Puff();
        Assert.True(d.Rota);
        Assert.False(Destructible.PuntoBloqueado(punto));
        // A broken door stops blocking at once, but the object is still there until it is
        // destroyed within the next half second.
        Assert.True(d != null);
        Segundos(0.5f);
        Assert.True(d == null);
    }
}
