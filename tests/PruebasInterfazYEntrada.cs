/*
 * Tests the HUD, level completion, help windows, level loader, input sources, pointer, save data
 * and audio with rumble in the simulated engine. Pulsa holds a control for exactly one engine
 * step, Texto reads a UI Text by path, and Centro turns a UI rectangle into a screen point for
 * mouse clicks. Disparos and Fuentes inspect the sources under GestorAudio. Save data goes to the
 * temporary file set up by Escena; assigning a new ProveedorArchivo reloads from disk, which is
 * how a restart of the game is simulated. PruebasAyudaNivel3 reuses Pulsa, Texto and Centro in a
 * scene named Nivel3.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Interfaz, entrada, guardado y sonido: HUD y luciérnagas escondidas, flor hogar y paso de nivel, ayudas,
/// cargador de nivel, entrada (ratón, mando, Joy-Con), puntero, guardado, audio y vibración.
/// </summary>
public class PruebasInterfazYEntrada : Escena
{
    // --- Ayudantes ---------------------------------------------------------------------------

    internal static void Pulsa(ButtonControl boton)
    {
        // The press is visible for one step and released afterwards, so the next step sees the
        // release. This keeps toggles from firing twice.
        boton.Pulsar();
        Motor.Paso();
        boton.Soltar();
    }

    /// <summary>
    /// Find returns null for a wrong path, so a bad path fails with a null reference rather than an
    /// assertion.
    /// </summary>
    internal static string Texto(Transform raiz, string ruta) => raiz.Find(ruta).GetComponent<Text>().text;

    /// <summary>Centro en pantalla de un rectángulo de la interfaz (escala 1 a 1920x1080).</summary>
    internal static Vector2 Centro(Transform rt)
    {
        // The screen origin is converted into the rectangle's local space with no camera
        // (overlay). Negating that offset gives the rectangle's centre on screen; for example,
        // local (-960,-540) gives a centre of (960,540).
        RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)rt, Vector2.zero, null, out Vector2 local);
        return -local;
    }

    /// <summary>
    /// This throws if no GestorAudio exists, unlike Sonidos in the crystal tests.
    /// </summary>
    static AudioSource[] Fuentes() => GameObject.Find("GestorAudio").GetComponentsInChildren<AudioSource>();

    /// <summary>
    /// Only the first source's recorded one-shots are read, each with its volume.
    /// </summary>
    static List<(AudioClip clip, float volumen)> Disparos() => Fuentes()[0].Disparos;

    static void Cerca(Vector2 esperado, Vector2 real) => Assert.True(Vector2.Distance(esperado, real) < 0.01f, "esperado " + esperado + ", real " + real);

    static GameObject Lumi(Vector2 pos) => Crear("Lumi", pos, typeof(ComportamientoLumi));

    // --- Trabajos ----------------------------------------------------------------------------

    [Fact]
    public void LumiRecogeUnaLuciernagaYElHudCuentaLuciernagasYFlores()
    {
        Gamepad mando = InputSystem.AddDevice<Gamepad>();
        Sprite glow = Resources.Load<Sprite>("PanelRedondeado");
        // A is at (2,1) and B at (-5,1). Only A gets a glow sprite, taken from Resources.
        GameObject a = Crear("A", new Vector2(2f, 1f), g => g.GetComponent<LuciernagaEscondida>().spriteGlow = glow, typeof(LuciernagaEscondida));
        Crear("B", new Vector2(-5f, 1f), typeof(LuciernagaEscondida));
        // Two crystals are the flowers the HUD counts, so both counters start at 0/2.
        Cristal flor = Crear("Flor1", new Vector2(-3f, -2f), typeof(Cristal)).GetComponent<Cristal>();
        Crear("Flor2", new Vector2(3f, -2f), typeof(Cristal));
        Transform hud = Crear("Hud", Vector2.zero, typeof(ContadorLuciernagas)).transform;
        Motor.Paso();
        Assert.Equal("0/2", Texto(hud, "CanvasContador/Texto"));
        Assert.Equal("0/2", Texto(hud, "CanvasContador/TextoFlores"));

        // Lumi is placed on A and collects it in one step. The save key is the scene name plus the
        // object name, and a pickup flash appears that is gone within a second.
        Lumi(new Vector2(2f, 1f));
        Motor.Paso();
        Assert.True(SistemaGuardado.LuciernagaRecogida("Nivel1/A"));
        Assert.False(a.activeSelf);
        Assert.NotNull(GameObject.Find("DestelloLuciernaga"));
        Assert.Contains(Disparos(), d => d.clip.name == "Chispa");
        // The pickup rumble sets the high motor to 0.35.
        Assert.Equal(0.35f, mando.VelocidadAlta);

        // Activating one flower moves the flower count to 1/2.
        flor.MarcarActivo();
        Motor.Paso();
        Assert.Equal("1/2", Texto(hud, "CanvasContador/Texto"));
        Assert.Equal("1/2", Texto(hud, "CanvasContador/TextoFlores"));
        Segundos(1f);
        Assert.Null(GameObject.Find("DestelloLuciernaga"));
    }

    [Fact]
    public void LumiEnLaFlorCompletaElNivelUnaVezYCargaElSiguiente()
    {
        // Two scenes are loaded in order so that finishing Nivel1 leads to Nivel2. Two of the
        // pre-registered keys belong to Nivel1.
        Motor.Reiniciar("Nivel1", "Nivel2");
        Gamepad mando = InputSystem.AddDevice<Gamepad>();
        foreach (string clave in new[] { "Nivel1/a", "Nivel1/b", "Nivel2/c" }) SistemaGuardado.RegistrarLuciernaga(clave);
        ResolutorNivel resolutor = Crear("Resolutor", Vector2.zero, typeof(ResolutorNivel)).GetComponent<ResolutorNivel>();
        Cristal cristal = Crear("Cristal", new Vector2(-4f, 0f), typeof(Cristal)).GetComponent<Cristal>();
        int llegadas = 0;
        GameObject flor = Crear("Flor", new Vector2(3f, 0f), g => g.GetComponent<FlorHogar>().alLlegarLumi.AddListener(() => llegadas++),
            typeof(SpriteRenderer), typeof(Light2D), typeof(FlorHogar), typeof(GlowFlor), typeof(LuzFlor2D),
            typeof(CelebracionLuciernagas), typeof(TransicionNivel));
        // Lumi stands on the flower, but the level is unsolved, so no arrival fires and the flower
        // stays dim (alpha 0.1, light 0.25).
        Lumi(new Vector2(3f, 0f));
        Segundos(1f);
        Assert.Equal(0, llegadas);
        Assert.Equal(0.1f, flor.GetComponent<SpriteRenderer>().color.a, 3);
        Assert.Equal(0.25f, flor.GetComponent<Light2D>().intensity, 3);

        // Activating the only crystal solves the level. On the next step the arrival fires and the
        // flower brightens.
        resolutor.IntentarActivar(cristal);
        Motor.Paso();
        Assert.Equal(1, llegadas);
        Assert.True(flor.GetComponent<SpriteRenderer>().color.a > 0.5f);
        Assert.True(flor.GetComponent<Light2D>().intensity > 1.1f);
        Assert.Equal((0.3f, 0.5f), (mando.VelocidadBaja, mando.VelocidadAlta));   // la flor y la celebración, el mayor de cada motor
        Assert.Contains(Disparos(), d => d.clip.name == "AcordeFlor");
        Assert.Contains("Nivel1", SistemaGuardado.Datos.nivelesCompletados);
        Assert.NotNull(GameObject.Find("Bailarina_01"));
        Assert.Null(GameObject.Find("Bailarina_02"));

        // Arrival fires only once. The scene is still Nivel1 at 4.5 s and switches to Nivel2 by
        // 5.5 s.
        Segundos(3.5f);
        Assert.Equal(1, llegadas);
        Assert.Equal("Nivel1", SceneManager.GetActiveScene().name);
        Segundos(1f);
        Assert.Equal("Nivel2", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ElObeliscoAbreSuAyudaConLumiCercaYLaCierraAlAlejarse()
    {
        AyudaContextual ventana = Crear("AyudaContextual", Vector2.zero, typeof(AyudaContextual)).GetComponent<AyudaContextual>();
        GameObject obelisco = Crear("Obelisco", new Vector2(1.5f, 0f),
            g => { var o = g.GetComponent<ObeliscoAyuda>(); o.claveAyuda = "ctx_grafo"; o.glow = g.GetComponent<SpriteRenderer>(); },
            typeof(SpriteRenderer), typeof(ObeliscoAyuda));
        SpriteRenderer runa = obelisco.GetComponent<SpriteRenderer>();
        // The obelisk is 1.5 units from Lumi, close enough to open the window. The window shows
        // the localised text, not the key.
        Lumi(Vector2.zero);
        Segundos(0.5f);
        Assert.True(ventana.Abierta);
        Assert.Equal(Localizacion.T("ctx_grafo"), ventana.Texto);
        Assert.NotEqual("ctx_grafo", ventana.Texto);
        Assert.True(runa.color.a > 0.6f);

        // Moving the obelisk to 6 units away closes the window and dims the rune below 0.36.
        obelisco.transform.position = new Vector3(6f, 0f, 0f);
        Segundos(0.5f);
        Assert.False(ventana.Abierta);
        Assert.True(runa.color.a < 0.36f);
    }

    [Fact]
    public void ElCargadorAplicaLaDefinicionYLaPistaRecorreLosCristalesEnOrden()
    {
        // Every definition field set here is expected to be copied onto its component after one
        // step.
        var def = ScriptableObject.CreateInstance<LevelDefinition>();
        def.requiereOrden = true;
        def.mostrarPistaInicial = true;
        def.intervaloPista = 0.5f;
        def.velocidadLumi = 2f;
        def.fuerzaPuff = 0.9f;
        def.drenajeSustain = 0.3f;
        def.radioAccionViento = 1.7f;
        def.configuracionLinterna = ScriptableObject.CreateInstance<ConfiguracionHaz>();
        ResolutorNivel resolutor = Crear("Resolutor", Vector2.zero, typeof(ResolutorNivel)).GetComponent<ResolutorNivel>();
        // Creados al revés de su orden: la pista sigue indiceOrden.
        Material segundo = Crear("C2", new Vector2(2f, 2f), g => g.GetComponent<Cristal>().indiceOrden = 2, typeof(SpriteRenderer), typeof(Cristal)).GetComponent<SpriteRenderer>().sharedMaterial;
        Material primero = Crear("C1", new Vector2(-2f, 2f), g => g.GetComponent<Cristal>().indiceOrden = 1, typeof(SpriteRenderer), typeof(Cristal)).GetComponent<SpriteRenderer>().sharedMaterial;
        ComportamientoLumi lumi = Lumi(Vector2.zero).GetComponent<ComportamientoLumi>();
        HazDeLuz haz = Crear("Haz", Vector2.zero, typeof(HazDeLuz)).GetComponent<HazDeLuz>();
        SistemaViento viento = Crear("Viento", Vector2.zero, typeof(SistemaViento)).GetComponent<SistemaViento>();
        Crear("Cargador", Vector2.zero, g => g.GetComponent<CargadorNivel>().definicion = def, typeof(CargadorNivel));
        Motor.Paso();
        Assert.True(resolutor.requiereOrden);
        Assert.Equal(2f, lumi.velocidadMaxima);
        Assert.Same(def.configuracionLinterna, haz.configuracion);
        Assert.Equal((0.9f, 0.3f, 1.7f), (viento.fuerzaPuff, viento.drenajeSustain, viento.radioAccion));

        // By 1.1 s the hint highlights C1 (green above 0.6); after the 0.5 interval it moves to
        // C2.
        Segundos(1.1f);
        Assert.True(primero.color.g > 0.6f);
        Assert.True(segundo.color.g < 0.35f);
        Segundos(0.5f);
        Assert.True(primero.color.g < 0.35f);
        Assert.True(segundo.color.g > 0.6f);
    }

    [Fact]
    public void LaEntradaLeeRatonYTecladoMandoYJoyConHastaQueSeBloquea()
    {
        CrearCamara();
        EntradaJoyCon e = Crear("Entrada", Vector2.zero, typeof(EntradaJoyCon)).GetComponent<EntradaJoyCon>();
        int puffs = 0;
        e.AlPuff += _ => puffs++;
        Keyboard tec = Keyboard.current;
        // (1440,810) is three quarters across a 1920x1080 screen, which normalises to (0.5,0.5) on
        // a -1..1 scale: (1440-960)/960 and (810-540)/540.
        Mouse.current.position.Poner(new Vector2(1440f, 810f));
        Mouse.current.rightButton.Pulsar();
        tec.rightArrowKey.Pulsar();
        tec.leftShiftKey.Pulsar();
        tec.leftCtrlKey.Pulsar();
        Segundos(0.5f);
        Cerca(new Vector2(0.5f, 0.5f), e.ApuntadoNormalizado);
        Assert.True(e.HazActivo && e.SustainActivo && e.Concentracion > 0.95f);
        Assert.Equal(1f, e.Brisa);
        Assert.Equal(0.35f, e.ApuntadoViento.x, 3);
        // The second space press lands within the cooldown and is ignored.
        Pulsa(tec.spaceKey);
        Pulsa(tec.spaceKey);   // dentro del enfriamiento
        Assert.Equal(1, puffs);

        // Mando: zona muerta y curva (0.59 → 0.5 → 0.25), gatillos y golpe de palanca.
        Gamepad mando = InputSystem.AddDevice<Gamepad>();
        e.curvaRespuesta = 2f;
        mando.leftStick.Poner(new Vector2(0.59f, 0f));
        mando.leftTrigger.Poner(0.5f);
        mando.rightTrigger.Poner(0.4f);
        Segundos(0.5f);
        // The aim moves incrementally rather than jumping to the stick value. It starts from 0.5
        // and adds the curved 0.25 × 1.2 × 0.5 s, giving 0.65.
        Assert.Equal(0.5f + 0.25f * 1.2f * 0.5f, e.ApuntadoNormalizado.x, 2);
        Assert.Equal(0.5f, e.Concentracion, 1);
        Assert.Equal(0.4f, e.Brisa);
        // A full right-stick flick counts as a puff, bringing the total to 2.
        mando.rightStick.Poner(new Vector2(1f, 0f));
        Motor.Paso();
        Assert.Equal(2, puffs);

        // Joy-Con: 9° a la derecha = medio rango; ZL concentra; manotazo = sustain y un puff; Arriba recentra; B un frame.
        JoyConSimulado izq = JoyCons.Izquierdo, der = JoyCons.Derecho;
        JoyCons.Enchufar();
        Segundos(1.1f);
        // 30°/s for 0.3 s in 0.015 steps turns 9°, which gives an x of 0.5 and implies an 18° full
        // range.
        izq.GiroGradosPorSegundo = new Vector3(30f, 0f, 0f);
        Motor.Avanzar(0.3f, 0.015f);
        izq.GiroGradosPorSegundo = Vector3.zero;
        izq.Botones = BotonSimulado.ZL;
        Segundos(0.5f);
        Cerca(new Vector2(0.5f, 0f), e.ApuntadoNormalizado);
        Assert.True(e.Concentracion > 0.95f);
        // A fast roll on the right Joy-Con over 0.5 s keeps sustain on but yields only one puff.
        der.GiroGradosPorSegundo = new Vector3(0f, 0f, 300f);
        Segundos(0.5f);   // más que el enfriamiento: un solo puff por manotazo
        Assert.True(e.SustainActivo);
        Assert.Equal(3, puffs);
        der.GiroGradosPorSegundo = Vector3.zero;
        // Arriba recentres the aim to zero. B reads true only on the frame it is pressed.
        izq.Botones = BotonSimulado.Arriba;
        der.Botones = BotonSimulado.B;
        Motor.Paso();
        Assert.False(e.SustainActivo);
        Assert.True(e.BotonBJoyCon);
        Cerca(Vector2.zero, e.ApuntadoNormalizado);
        Motor.Paso();
        Assert.False(e.BotonBJoyCon);

        // Once input is blocked, the beam, sustain and breeze all read off.
        EntradaJoyCon.Bloqueada = true;
        Motor.Paso();
        Assert.False(e.HazActivo || e.SustainActivo);
        Assert.Equal(0f, e.Brisa);
    }

    [Fact]
    public void ElPunteroDaPrioridadAlTactoYEncuentraElTextoDebajo()
    {
        Camera cam = CrearCamara();
        Touchscreen tacto = InputSystem.AddDevice<Touchscreen>();
        Mouse.current.position.Poner(new Vector2(1440f, 810f));
        // With an orthographic size of 5, the 540 pixels above centre map to 5 units. The mouse at
        // (1440,810) is therefore at x=480/540×5=80/18 and y=270/540×5=2.5.
        Cerca(new Vector2(80f / 18f, 2.5f), EntradaPuntero.PosicionMundo(cam));
        var lienzo = new GameObject("Lienzo", typeof(Canvas));
        // Entry 0 is null, so a list with null slots is accepted; the text at index 2 sits 100
        // pixels below centre.
        Text[] textos = { null, NuevoTexto(lienzo, Vector2.zero), NuevoTexto(lienzo, new Vector2(0f, -100f)) };

        // A touch takes priority over the mouse. (1000,450) falls on the lower text, and the press
        // registers only on its first frame.
        tacto.primaryTouch.position.Poner(new Vector2(1000f, 450f));
        tacto.primaryTouch.press.Pulsar();
        Motor.Paso();
        Assert.True(EntradaPuntero.PulsadoEsteFrame);
        Assert.Equal(new Vector2(1000f, 450f), EntradaPuntero.Posicion);
        Assert.Equal(2, EntradaPuntero.TextoBajoPuntero(textos));
        Motor.Paso();
        Assert.False(EntradaPuntero.PulsadoEsteFrame);

        // After the touch is released, the mouse position is used again, and no text lies under it
        // (-1).
        tacto.primaryTouch.press.Soltar();
        Assert.Equal(new Vector2(1440f, 810f), EntradaPuntero.Posicion);
        Assert.Equal(-1, EntradaPuntero.TextoBajoPuntero(textos));
    }

    static Text NuevoTexto(GameObject lienzo, Vector2 pos)
    {
        Text t = new GameObject("Texto", typeof(Text)).GetComponent<Text>();
        // With worldPositionStays false, the anchored position set next is relative to the canvas.
        t.transform.SetParent(lienzo.transform, false);
        t.rectTransform.anchoredPosition = pos;
        return t;
    }

    [Fact]
    public void ElProgresoGuardadoSobreviveAReiniciarElJuego()
    {
        string ruta = Path.Combine(Carpeta, "guardado.json");
        // With no file yet, the game starts a new save.
        Assert.Empty(SistemaGuardado.Datos.luciernagas);   // sin archivo: partida nueva
        SistemaGuardado.Ajustes.sensibilidadLuz = 0.5f;
        SistemaGuardado.Ajustes.sensibilidadViento = 2f;
        SistemaGuardado.Guardar();
        // The pickup and the completed level are written without an explicit Guardar and still
        // survive the reload.
        SistemaGuardado.RegistrarLuciernaga("Nivel1/A");
        SistemaGuardado.MarcarNivelCompletado("Nivel1");

        SistemaGuardado.Proveedor = new ProveedorArchivo(ruta);
        Assert.True(SistemaGuardado.LuciernagaRecogida("Nivel1/A"));
        Assert.Contains("Nivel1", SistemaGuardado.Datos.nivelesCompletados);
        EntradaJoyCon e = Crear("Entrada", Vector2.zero, typeof(EntradaJoyCon)).GetComponent<EntradaJoyCon>();
        Gamepad mando = InputSystem.AddDevice<Gamepad>();
        mando.leftStick.Poner(new Vector2(1f, 0f));
        mando.rightStick.Poner(new Vector2(1f, 0f));
        Segundos(0.5f);
        // Light sensitivity 0.5 scales the full stick: 1.2 × 0.5 × 0.5 s gives 0.3. Wind
        // sensitivity 2 gives 0.7 × 2 × 0.5 s = 0.7.
        Assert.Equal(1.2f * 0.5f * 0.5f, e.ApuntadoNormalizado.x, 3);
        Assert.Equal(0.7f * 2f * 0.5f, e.ApuntadoViento.x, 3);

        // An empty file reloads as a new save with default settings.
        File.WriteAllText(ruta, "");
        SistemaGuardado.Proveedor = new ProveedorArchivo(ruta);
        Assert.False(SistemaGuardado.LuciernagaRecogida("Nivel1/A"));
        Assert.Equal(1f, SistemaGuardado.Ajustes.sensibilidadLuz);
    }

    [Fact]
    public void UnCristalSuenaSuNotaYElSoploYLaBrisaSuenanYVibranLoQueDuran()
    {
        CrearCamara();
        Crear("Entrada", Vector2.zero, typeof(EntradaJoyCon));
        Crear("Haz", Vector2.zero, typeof(HazDeLuz));
        Crear("Viento", Vector2.zero, typeof(SistemaViento));
        Crear("Cristal", Vector2.zero, g => g.GetComponent<Cristal>().gradoNota = 3, typeof(Cristal));
        Mouse.current.position.Poner(new Vector2(960f, 540f));
        // The crystal sits at the origin under the centred mouse, so the beam lands on it.
        Segundos(2.5f);   // haz amplio: intensidad 0.5, carga en 2 s
        AudioClip nota = Disparos().Single(d => d.clip.name.StartsWith("NotaCristal")).clip;
        var datos = new float[nota.samples];
        nota.GetData(datos, 0);
        int cruces = 0;
        // Sign changes are counted over the first half second; crossings divided by 2 × 0.5 s give
        // the frequency, which must be within 1% of 783.99 Hz.
        for (int i = 1; i < nota.frequency / 2; i++) if ((datos[i - 1] < 0f) != (datos[i] < 0f)) cruces++;
        Assert.InRange(cruces / (2f * 0.5f), 783.99f * 0.99f, 783.99f * 1.01f);   // Sol5, grado 3

        // Un puff que rompe una puerta: el crujido (0.6, 0.3 durante 0.25 s) no lo corta el pulso del puff.
        var puerta = Crear("Puerta", new Vector2(1f, 0f), typeof(Destructible)).GetComponent<Destructible>();
        Gamepad mando = InputSystem.AddDevice<Gamepad>();
        mando.rightStick.Poner(new Vector2(1f, 0f));
        Motor.Paso();
        mando.rightStick.Poner(Vector2.zero);
        Assert.Contains(Disparos(), d => d.clip.name == "Puff");
        Assert.True(puerta.Rota);
        // The crunch rumble is still held at 0.15 s and has dropped to zero by 0.3 s.
        Segundos(0.15f);
        Assert.Equal((0.6f, 0.3f), (mando.VelocidadBaja, mando.VelocidadAlta));
        Segundos(0.15f);
        Assert.Equal((0f, 0f), (mando.VelocidadBaja, mando.VelocidadAlta));

        Segundos(1f);
        AudioSource viento = Fuentes().First(f => f.loop);
        Assert.False(viento.isPlaying);
        // A full right trigger starts the looping wind source at volume 0.45 with low-motor
        // rumble. Release stops the rumble within 0.1 s while the sound fades out, and the sound
        // has stopped by 0.6 s.
        mando.rightTrigger.Poner(1f);
        Segundos(0.5f);
        Assert.True(viento.isPlaying);
        Assert.Equal(0.45f, viento.volume, 3);
        Assert.True(mando.VelocidadBaja > 0.05f);
        mando.rightTrigger.Poner(0f);
        Segundos(0.1f);
        Assert.Equal(0f, mando.VelocidadBaja);
        Assert.True(viento.volume < 0.45f);
        Segundos(0.5f);
        Assert.False(viento.isPlaying);
    }

    // --- Reglas ------------------------------------------------------------------------------

    [Fact]
    public void ElHudSoloCuentaLuciernagasDeSuEscenaYNoRepiteLasYaRecogidas()
    {
        foreach (string clave in new[] { "Nivel1/A", "Nivel1/Vieja", "Nivel2/Z" }) SistemaGuardado.RegistrarLuciernaga(clave);
        // El HUD arranca antes que las luciérnagas: ve "A" activa aunque ya esté recogida.
        Transform hud = Crear("Hud", Vector2.zero, typeof(ContadorLuciernagas)).transform;
        GameObject a = Crear("A", new Vector2(3f, 0f), typeof(LuciernagaEscondida));
        Crear("B", new Vector2(-3f, 0f), typeof(LuciernagaEscondida));
        Motor.Paso();
        Assert.False(a.activeSelf);
        // The HUD shows 2/3: A and Vieja are collected out of A, Vieja and B. Nivel2/Z belongs to
        // another scene and is not counted.
        Assert.Equal("2/3", Texto(hud, "CanvasContador/Texto"));
    }

    [Theory]
    [InlineData("Nivel12")]
    [InlineData("Bosque")]
    public void LaAyudaTomaLaPrimeraCifraDelNombreDeLaEscenaOElNivel1(string escena)
    {
        // The digit 1 in "Nivel12" and the missing digit in "Bosque" both select ayuda_nivel1. The
        // body doubles each newline of the text.
        Motor.Reiniciar(escena);
        Transform ayuda = Crear("Ayuda", Vector2.zero, typeof(AyudaNivel)).transform;
        Pulsa(Keyboard.current.hKey);
        Assert.Equal(Localizacion.T("ayuda_nivel1").Replace("\n", "\n\n"), Texto(ayuda, "CanvasAyuda/Panel/Cuerpo"));
    }

    [Fact]
    public void LosJoyConMandanSobreElMandoYEsteSobreElRatonSinPasarLaZonaMuerta()
    {
        CrearCamara();
        EntradaJoyCon e = Crear("Entrada", Vector2.zero, typeof(EntradaJoyCon)).GetComponent<EntradaJoyCon>();
        // Plugged-in Joy-Cons that do not move hold the aim at zero over both the stick and the
        // mouse.
        JoyCons.Enchufar();
        Gamepad mando = InputSystem.AddDevice<Gamepad>();
        mando.leftStick.Poner(new Vector2(1f, 0f));
        Mouse.current.position.Poner(new Vector2(1440f, 810f));
        Segundos(0.5f);
        Assert.Equal(Vector2.zero, e.ApuntadoNormalizado);

        // After unplugging, the full stick for 0.5 s gives 1.2 × 0.5 = 0.6.
        JoyCons.Desenchufar();
        Segundos(0.5f);
        Cerca(new Vector2(0.6f, 0f), e.ApuntadoNormalizado);
        mando.leftStick.Poner(new Vector2(0.12f, 0.12f));   // 0.17 < zonaMuertaPalanca 0.18
        Segundos(0.5f);
        Cerca(new Vector2(0.6f, 0f), e.ApuntadoNormalizado);

        // With the gamepad removed, the aim falls back to the mouse at (0.5,0.5).
        InputSystem.RemoveDevice(mando);
        Motor.Paso();
        Cerca(new Vector2(0.5f, 0.5f), e.ApuntadoNormalizado);
    }

    [Fact]
    public void JoyConPCPideElInformeCompletoYLeeBotonesEIntegraElGiro()
    {
        JoyCons.Enchufar();
        JoyConPC.Actualizar();
        Assert.True(JoyConPC.ParListo);
        // After one update both controllers have the IMU on and report mode 0x30.
        Assert.All(new[] { JoyCons.Izquierdo, JoyCons.Derecho }, j => Assert.True(j.ImuActivada && j.ModoInforme == 0x30));
        JoyCons.Izquierdo.Botones = BotonSimulado.ZL | BotonSimulado.Arriba | BotonSimulado.Menos;
        JoyCons.Derecho.Botones = BotonSimulado.ZR | BotonSimulado.B | BotonSimulado.Home;
        // Rates are integrated over 0.3 s: 100°/s gives a yaw of 30 and 50°/s a pitch of -15,
        // while the right controller's -60°/s gives -18. Giro.z stays the raw rate of 20.
        JoyCons.Izquierdo.GiroGradosPorSegundo = new Vector3(100f, 50f, 0f);
        JoyCons.Derecho.GiroGradosPorSegundo = new Vector3(-60f, 0f, 20f);
        Segundos(0.3f);
        JoyConPC.Actualizar();

        JoyConPC.Mando izq = JoyConPC.Izquierdo, der = JoyConPC.Derecho;
        Assert.Equal(JoyConPC.Boton.ZL | JoyConPC.Boton.Arriba | JoyConPC.Boton.Menos, izq.Botones);
        Assert.Equal(JoyConPC.Boton.ZR | JoyConPC.Boton.B | JoyConPC.Boton.Home, der.Botones);
        Assert.Equal(30f, izq.Guinada, 0.1f);
        Assert.Equal(-15f, izq.Cabeceo, 0.1f);   // punta arriba = cabeceo negativo
        Assert.Equal(-18f, der.Guinada, 0.1f);   // IMU espejada del derecho
        Assert.Equal(20f, der.Giro.z, 0.1f);
    }

    [Theory]
    [InlineData("{ roto")]
    [InlineData("{\"luciernagas\":null,\"ajustes\":null}")]
    public void UnGuardadoDanadoOIncompletoEmpiezaPartidaYSeVuelveAEscribir(string json)
    {
        // Both malformed JSON and null fields load as a new game with default settings. A
        // registration afterwards rewrites the file, so a reload finds X.
        string ruta = Path.Combine(Carpeta, "otro.json");
        Directory.CreateDirectory(Carpeta);
        File.WriteAllText(ruta, json);
        SistemaGuardado.Proveedor = new ProveedorArchivo(ruta);
        Assert.Equal(0, SistemaGuardado.LuciernagasConPrefijo(""));
        Assert.Equal(1f, SistemaGuardado.Ajustes.sensibilidadViento);
        SistemaGuardado.RegistrarLuciernaga("Nivel2/X");

        SistemaGuardado.Proveedor = new ProveedorArchivo(ruta);
        Assert.True(SistemaGuardado.LuciernagaRecogida("Nivel2/X"));
    }
}

/// <summary>La ayuda de nivel en una escena "Nivel3".</summary>
public class PruebasAyudaNivel3 : Escena
{
    /// <summary>
    /// Passing the scene name makes the help window pick ayuda_nivel3.
    /// </summary>
    public PruebasAyudaNivel3() : base("Nivel3") { }

    [Fact]
    public void LaAyudaSeAbreYCierraConHSelectYElBotonYPausaEnTiempoReal()
    {
        Gamepad mando = InputSystem.AddDevice<Gamepad>();
        Mouse raton = Mouse.current;
        KeyControl h = Keyboard.current.hKey;
        Transform ayuda = Crear("Ayuda", Vector2.zero, typeof(AyudaNivel)).transform;
        Transform panel = ayuda.Find("CanvasAyuda/Panel");
        CanvasGroup grupo = panel.GetComponent<CanvasGroup>();
        Time.timeScale = 0f;   // ya en pausa por otro motivo: no se abre
        PruebasInterfazYEntrada.Pulsa(h);
        Assert.False(AyudaNivel.Abierta);

        // Opening pauses the game (timeScale 0), and closing restores the previous 0.5.
        Time.timeScale = 0.5f;
        PruebasInterfazYEntrada.Pulsa(h);
        Assert.True(AyudaNivel.Abierta);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(Localizacion.T("ayuda"), PruebasInterfazYEntrada.Texto(panel, "Titulo"));
        Assert.Equal(Localizacion.T("ayuda_nivel3").Replace("\n", "\n\n"), PruebasInterfazYEntrada.Texto(panel, "Cuerpo"));
        // The fade advances in real time while paused: the panel is nearly transparent after one
        // step and fully visible by 0.25 s.
        Assert.InRange(grupo.alpha, 0.05f, 0.1f);
        Segundos(0.25f);
        Assert.Equal(1f, grupo.alpha);
        PruebasInterfazYEntrada.Pulsa(h);
        Assert.False(AyudaNivel.Abierta);
        Assert.Equal(0.5f, Time.timeScale);
        Segundos(0.25f);
        // After the fade-out the panel is deactivated.
        Assert.False(panel.gameObject.activeSelf);

        // Select on the gamepad and the on-screen help button each toggle the window.
        PruebasInterfazYEntrada.Pulsa(mando.selectButton);
        Assert.True(AyudaNivel.Abierta);
        PruebasInterfazYEntrada.Pulsa(mando.selectButton);
        Assert.False(AyudaNivel.Abierta);
        raton.position.Poner(PruebasInterfazYEntrada.Centro(ayuda.Find("CanvasAyuda/BotonAyuda")));
        PruebasInterfazYEntrada.Pulsa(raton.leftButton);
        Assert.True(AyudaNivel.Abierta);
        PruebasInterfazYEntrada.Pulsa(raton.leftButton);
        Assert.False(AyudaNivel.Abierta);

        // ⓧ y B solo cierran.
        Segundos(0.25f);
        // With help closed, clicking where the close button sits and pressing B leave it closed.
        raton.position.Poner(PruebasInterfazYEntrada.Centro(panel.Find("Placa/BotonCerrar")));
        PruebasInterfazYEntrada.Pulsa(raton.leftButton);
        PruebasInterfazYEntrada.Pulsa(mando.buttonEast);
        Assert.False(AyudaNivel.Abierta);
        // H opens the window, and the close button or B then closes it; the game returns to 0.5
        // speed.
        PruebasInterfazYEntrada.Pulsa(h);
        PruebasInterfazYEntrada.Pulsa(raton.leftButton);
        Assert.False(AyudaNivel.Abierta);
        PruebasInterfazYEntrada.Pulsa(h);
        PruebasInterfazYEntrada.Pulsa(mando.buttonEast);
        Assert.False(AyudaNivel.Abierta);
        Assert.Equal(0.5f, Time.timeScale);
    }
}
