/*
 * Exercises the crystal-puzzle components in the simulated engine. Each test builds its scene with
 * Crear, so fields are set before Awake/OnEnable run. It then drives the light sensors, either by
 * feeding light every frame through Luz or by advancing game time. It checks crystal states, the
 * clip names recorded on the GestorAudio source, gamepad rumble speeds and the x positions of the
 * fog bursts that get spawned. Crystals given a parent belong to that constellation and are kept
 * out of the level resolver, so the same crystal helper serves both puzzle paths.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using Xunit;

/// <summary>Cristales, constelaciones, notas, semilla, llamas de anclaje, luciérnagas perdidas y coreografía final.</summary>
public class PruebasCristales : Escena
{
    // Cristal con su sensor; con padre pertenece a esa constelación (no cuenta para el nivel).
    static Cristal NuevoCristal(string nombre, Vector2 pos, int orden, float carga = 0.1f, Transform padre = null, int grado = -1)
    {
        // The configure lambda runs while the object is still inactive, so parent, order, note
        // degree and charge time are all in place before the crystal wakes. Only SpriteRenderer
        // and Cristal are listed, so the LightSensitive that is read here must come with Cristal.
        return Crear(nombre, pos, g =>
        {
            if (padre != null) g.transform.SetParent(padre);
            var c = g.GetComponent<Cristal>();
            c.indiceOrden = orden;
            c.gradoNota = grado;
            // A parentless crystal counts toward the level; a parented one counts only for its
            // constellation.
            c.cuentaParaElNivel = padre == null;
            g.GetComponent<LightSensitive>().tiempoActivacion = carga;
        }, typeof(SpriteRenderer), typeof(Cristal)).GetComponent<Cristal>();
    }

    /// <summary>
    /// The child is created at the parent's position and parented inside the configure step, so it
    /// is already a child when it activates.
    /// </summary>
    static T Hijo<T>(Component padre) where T : Component =>
        Crear(typeof(T).Name, padre.transform.position, g => g.transform.SetParent(padre.transform), typeof(T)).GetComponent<T>();

    // Lo que hace el haz: luz al sensor cada frame antes de avanzarlo.
    static void Luz(Component c, int frames = 9)
    {
        // The sensor gets light before each step, which is the order the beam uses; with the
        // default of 9 frames a 0.1 charge time is enough to activate it.
        var s = c.GetComponent<LightSensitive>();
        for (int i = 0; i < frames; i++)
        {
            s.RecibirLuz(1f);
            Motor.Paso();
        }
    }

    /// <summary>
    /// Each call creates a separate 2x2 sprite with a centred pivot, so Assert.Same and
    /// Assert.Contains can tell which one a renderer ended up with.
    /// </summary>
    static Sprite Dibujo() => Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));

    /// <summary>
    /// Returns the names of the clips fired on the GestorAudio source, or an empty list when no
    /// audio manager has been created yet.
    /// </summary>
    static List<string> Sonidos() =>
        GameObject.Find("GestorAudio")?.GetComponent<AudioSource>().Disparos.Select(d => d.clip.name).ToList() ?? new List<string>();

    /// <summary>
    /// Only x is returned. The ordered comparisons below expect the bursts in the order they were
    /// spawned, which is how the left-to-right sequence is checked.
    /// </summary>
    static float[] Estallidos() =>
        Object.FindObjectsByType<EstallidoNiebla>(FindObjectsSortMode.None).Select(e => e.transform.position.x).ToArray();

    [Fact]
    public void ElHazDespiertaLosCristalesConNotaYVibracionYTodosDespiertosCompletanElNivel()
    {
        CrearCamara();
        // The gamepad records the rumble speeds (VelocidadBaja/VelocidadAlta) that are asserted
        // after activation.
        var mando = InputSystem.AddDevice<Gamepad>();
        Crear("Entrada", Vector2.zero, typeof(EntradaJoyCon));
        Crear("Haz", Vector2.zero, typeof(HazDeLuz));   // el mando apunta donde arranca el haz
        int completas = 0;
        // alCompletarTodas is counted so the test can require exactly one completion.
        var resolutor = Crear("Resolutor", Vector2.zero, typeof(ResolutorNivel)).GetComponent<ResolutorNivel>();
        resolutor.alCompletarTodas.AddListener(() => completas++);
        // A charges in 0.5 and B in 1.5, both near the origin where the beam starts; degrees 2 and
        // 4 select the clips NotaCristal2 and NotaCristal4.
        var a = NuevoCristal("A", new Vector2(-0.5f, 0f), 0, 0.5f, grado: 2);
        var b = NuevoCristal("B", new Vector2(0.5f, 0f), 1, 1.5f, grado: 4);
        var glow = Hijo<GlowCristal>(a).GetComponent<SpriteRenderer>();
        var luz = Hijo<LuzCristal2D>(a).GetComponent<Light2D>();
        var halo = Hijo<FarolQueLlama>(a).GetComponent<SpriteRenderer>();
        var imagen = Hijo<ImagenAlActivar>(a).GetComponent<SpriteRenderer>();
        var arte = Hijo<AnimacionCristal>(a);
        arte.fotogramas = new[] { Dibujo(), Dibujo() };
        var sa = a.GetComponent<LightSensitive>();

        // Dormido bajo el haz: el brillo y la luz siguen la carga; la imagen sigue oculta.
        Segundos(0.5f);
        // While A is still asleep, the child visuals track exposure linearly. For example,
        // exposure 0.6 gives a glow alpha of 0.21 (×0.35) and a light intensity of 0.3 (×0.5).
        Assert.InRange(sa.Exposicion01, 0.2f, 0.99f);
        Assert.Equal(sa.Exposicion01 * 0.35f, glow.color.a, 3);
        Assert.Equal(sa.Exposicion01 * 0.5f, luz.intensity, 3);
        Assert.False(imagen.enabled);

        while (a.Estado == EstadoCristal.Dormido && Time.time < 3f) Motor.Paso();
        Assert.Equal(EstadoCristal.Activo, a.Estado);
        Assert.Equal("NotaCristal2", Sonidos().Last());
        // Activation pulses the gamepad at 0.1 on the low motor and 0.35 on the high motor.
        Assert.Equal((0.1f, 0.35f), (mando.VelocidadBaja, mando.VelocidadAlta));
        Assert.Equal(EstadoCristal.Dormido, b.Estado);
        Assert.False(resolutor.Completado);
        // One frame after waking, the glow, light and halo move into their awake ranges, which sit
        // above the sleeping ratios.
        Motor.Paso();
        Assert.InRange(glow.color.a, 0.34f, 0.71f);
        Assert.InRange(luz.intensity, 0.54f, 1.11f);
        Assert.InRange(halo.color.a, 0.34f, 0.71f);

        while (!resolutor.Completado && Time.time < 8f) Motor.Paso();
        Assert.Equal("NotaCristal4", Sonidos().Last());
        // After the second note, 0.5 s is enough for completion, and the listener must have run
        // only once.
        Segundos(0.5f);
        Assert.Equal(1, completas);
        Assert.Equal(new[] { EstadoCristal.Completado, EstadoCristal.Completado }, new[] { a.Estado, b.Estado });
        // Completed values are fixed rather than exposure-driven: glow 0.5, light 0.9, halo 0.5.
        Assert.Equal(0.5f, glow.color.a, 3);
        Assert.Equal(0.9f, luz.intensity, 3);
        Assert.Equal(0.5f, halo.color.a, 3);
        // The image stays disabled until completion, then shows fully opaque.
        Assert.True(imagen.enabled);
        Assert.Equal(1f, imagen.color.a, 3);
        Assert.Contains(arte.GetComponent<SpriteRenderer>().sprite, arte.fotogramas);   // gira y flota
        Assert.NotEqual(0f, arte.transform.localPosition.y);
    }

    [Fact]
    public void LaConstelacionEnOrdenTrazaSusLineasYAbreLaBarreraDeRamas()
    {
        // The barrier box is 1x4 centred at x=5, so it covers y from -2 to 2 and the probe point
        // (5, 1) lies inside it.
        var barrera = Crear("Barrera", new Vector2(5f, 0f), g =>
        {
            var o = g.GetComponent<Obstaculo>();
            o.forma = Obstaculo.Forma.Caja;
            o.tamano = new Vector2(1f, 4f);
        }, typeof(BarreraRamas), typeof(Obstaculo), typeof(SpriteRenderer)).GetComponent<BarreraRamas>();
        var go = Crear("Constelacion", Vector2.zero, typeof(ConstelacionCristales), typeof(LineasDeGrafo));
        var k = go.GetComponent<ConstelacionCristales>();
        var c = new[]
        {
            NuevoCristal("C0", new Vector2(-2f, 0f), 0, padre: go.transform),
            NuevoCristal("C1", new Vector2(2f, 0f), 1, padre: go.transform),
            NuevoCristal("C2", new Vector2(0f, 3f), 2, padre: go.transform),
        };
        // With requiereOrden set, the crystals must be lit in their indiceOrden order 0, 1, 2.
        k.cristales = c;
        k.requiereOrden = true;
        k.barrera = barrera;

        Luz(c[0]);
        Luz(c[1]);
        Segundos(0.5f);
        // Línea entera entre C0 y C1 (sin sprite mide 2 unidades: escala = 4 / 2); C2 duerme: sin línea.
        Transform l1 = go.transform.Find("Linea_1");
        Assert.True(l1.GetComponent<SpriteRenderer>().enabled);
        Assert.Equal(2f, l1.localScale.x, 3);
        Assert.Equal(0f, l1.position.x, 3);
        // No line toward C2 exists while C2 sleeps.
        Assert.Null(go.transform.Find("Linea_2"));
        Assert.True(Obstaculo.PuntoBloqueado(new Vector2(5f, 1f), 0f));

        // Lighting C2 third completes the sequence within those frames.
        Luz(c[2]);
        Assert.True(k.Completado);
        Assert.True(barrera.Abierta);
        // The barrier stops blocking as soon as it opens, even though its sprite is still fading.
        Assert.False(Obstaculo.PuntoBloqueado(new Vector2(5f, 1f), 0f));
        // At 0.6 s the fade is partway, with alpha between 0.2 and 0.8; by 1.4 s in total the
        // barrier object is deactivated.
        Segundos(0.6f);
        Assert.InRange(barrera.GetComponent<SpriteRenderer>().color.a, 0.2f, 0.8f);
        Assert.True(go.transform.Find("Linea_2").GetComponent<SpriteRenderer>().enabled);
        Segundos(0.8f);
        Assert.False(barrera.gameObject.activeSelf);
    }

    [Fact]
    public void LasNotasLiberadasCaenASuHuecoYLaPistaRepiteLaFraseEnOrden()
    {
        // Note i and web i both sit at (3i, 2). Each note is tinted red so the test can see the
        // tint carried over to the slot it lands in.
        var notas = new NotaSuelta[2];
        var dibujos = new[] { Dibujo(), Dibujo() };
        var telas = new Destructible[2];
        for (int i = 0; i < 2; i++)
        {
            // j copies i so each configure lambda captures its own index rather than the shared
            // loop variable.
            int j = i;
            telas[i] = Crear("Tela" + i, new Vector2(3f * i, 2f), typeof(Destructible)).GetComponent<Destructible>();
            notas[i] = Crear("Nota" + i, new Vector2(3f * i, 2f), g =>
            {
                g.GetComponent<NotaSuelta>().telarana = telas[j];
                g.GetComponent<SpriteRenderer>().sprite = dibujos[j];
                g.GetComponent<SpriteRenderer>().color = new Color(1f, 0f, 0f);
            }, typeof(NotaSuelta), typeof(SpriteRenderer)).GetComponent<NotaSuelta>();
        }
        // The slots are created inside the configure step so the constellation, placer and track
        // are wired before the Pentagrama activates.
        Cristal[] huecos = null;
        var col = Crear("Pentagrama", Vector2.zero, g =>
        {
            // La frase va por indiceOrden, no por el orden de la lista.
            huecos = new[]
            {
                NuevoCristal("Hueco0", Vector2.zero, 1, padre: g.transform, grado: 4),
                NuevoCristal("Hueco1", new Vector2(3f, 0f), 0, padre: g.transform, grado: 2),
            };
            foreach (var h in huecos) Hijo<AnimacionCristal>(h).fotogramas = new[] { Dibujo(), Dibujo() };
            g.GetComponent<ConstelacionCristales>().cristales = huecos;
            var cn = g.GetComponent<ColocadorDeNotas>();
            cn.notas = notas;
            cn.pista = g.GetComponent<PistaMelodica>();
            // The track starts disabled and is expected to turn on only once every note is placed.
            // It waits 0.5 before starting and 1 between notes.
            cn.pista.enabled = false;
            cn.pista.esperaInicial = 0.5f;
            cn.pista.intervalo = 1f;
        }, typeof(ColocadorDeNotas), typeof(PistaMelodica)).GetComponent<ColocadorDeNotas>();

        Segundos(1f);
        // After a full second the note has not moved, because its web still holds it.
        Assert.Equal(2f, notas[0].transform.position.y, 3);   // presa en su telaraña
        // A puff on the web frees the note; the loop is capped at 3 s.
        telas[0].RecibirPuff();
        while (!notas[0].Libre && Time.time < 3f) Motor.Paso();
        Segundos(0.1f);
        Assert.False(notas[0].Colocada);
        // 0.1 s after release the note is falling, below its start of 2 but not yet placed.
        Assert.InRange(notas[0].transform.position.y, 1f, 1.99f);   // libre, cae
        // Within 1.5 s the note lands in Hueco0 at the origin, deactivates and takes that
        // position.
        Segundos(1.5f);
        Assert.True(notas[0].Colocada);
        Assert.False(notas[0].gameObject.activeSelf);
        Assert.Equal(Vector3.zero, notas[0].transform.position);
        var visual = huecos[0].GetComponentInChildren<AnimacionCristal>().GetComponent<SpriteRenderer>();
        // The slot's visual takes the note's own sprite and its red tint at full alpha (r 1, g 0,
        // a 1).
        Assert.Same(dibujos[0], visual.sprite);
        Assert.Equal((1f, 0f, 1f), (visual.color.r, visual.color.g, visual.color.a));
        // The second note is untouched, still held at y=2.
        Assert.Equal(2f, notas[1].transform.position.y, 3);
        Assert.False(col.pista.enabled);

        telas[1].RecibirPuff();
        while (!col.TodoColocado && Time.time < 8f) Motor.Paso();
        Assert.True(col.pista.enabled);
        Segundos(3.2f);
        // Hueco1 has order 0 and degree 2, and Hueco0 has order 1 and degree 4. The phrase is
        // therefore NotaCristal2 then NotaCristal4, heard twice.
        Assert.Equal(new[] { "NotaCristal2", "NotaCristal4", "NotaCristal2", "NotaCristal4" },
            Sonidos().Where(s => s.StartsWith("NotaCristal")));
    }

    [Fact]
    public void LaSemillaEncendidaEsAtraidaPorSuFarolDormidoYLeEntregaLaLuz()
    {
        var go = Crear("Faroles", Vector2.zero, typeof(ConstelacionCristales));
        var farol = NuevoCristal("Farol", new Vector2(2f, 0f), 0, padre: go.transform, grado: 3);
        go.GetComponent<ConstelacionCristales>().cristales = new[] { farol };
        var semilla = Crear("Semilla", Vector2.zero, g =>
        {
            // With gravity off, the only thing that can move the seed is the lantern's pull.
            g.GetComponent<Rigidbody2D>().gravityScale = 0f;
            g.GetComponent<SemillaDeLuz>().constelacion = go.GetComponent<ConstelacionCristales>();
        }, typeof(SemillaDeLuz), typeof(Rigidbody2D)).GetComponent<SemillaDeLuz>();

        // While unlit, the seed stays at the origin for a full second.
        Segundos(1f);
        Assert.False(semilla.Encendida);
        Assert.Equal(Vector3.zero, semilla.transform.position);   // apagada, el farol no la llama
        // Sixty frames of light ignite the seed. The pull has started, but the seed is still short
        // of the lantern at x=2.
        Luz(semilla, 60);
        Assert.True(semilla.Encendida);
        Assert.InRange(semilla.transform.position.x, 0.05f, 1.05f);   // ya tira de ella, aún no ha llegado
        Assert.Equal(EstadoCristal.Dormido, farol.Estado);

        while (farol.Estado == EstadoCristal.Dormido && Time.time < 6f) Motor.Paso();
        Assert.NotEqual(EstadoCristal.Dormido, farol.Estado);
        Assert.InRange(Vector2.Distance(semilla.transform.position, farol.transform.position), 0f, 0.95f);
        Assert.Contains("NotaCristal3", Sonidos());
        // Four seconds after delivering, the seed has gone out again.
        Segundos(4f);
        Assert.False(semilla.Encendida);
    }

    [Fact]
    public void ElPuntoCargaConLumiCercaYLaAranaLejosYLaLlamaCreceYDestella()
    {
        var cam = CrearCamara();
        Crear("Entrada", Vector2.zero, typeof(EntradaJoyCon));
        Crear("Haz", Vector2.zero, typeof(HazDeLuz));
        Crear("Lumi", new Vector2(-6f, 0f), typeof(ComportamientoLumi));
        // The spider is a child of the web at x=6 with territory radius 3, so its reach ends at
        // x=3.
        var tela = Crear("Tela", new Vector2(6f, 0f));
        var arana = Crear("Arana", new Vector2(6f, 0f), g =>
        {
            g.transform.SetParent(tela.transform);
            g.GetComponent<AranaGuardiana>().radioTerritorio = 3f;
        }, typeof(AranaGuardiana)).transform;
        // P at x=0 has guardian radius 2 and Q at x=0.9 has radius 3. The spider at the edge (x=3)
        // is therefore 3 from P, which is not within 2, and 2.1 from Q, which is within 3. Only Q
        // ends up guarded.
        RequiereLumiCerca Punto(string n, float x, float radioGuardian) => Crear(n, new Vector2(x, 0f), g =>
        {
            var r = g.GetComponent<RequiereLumiCerca>();
            r.guardian = arana;
            r.radioGuardian = radioGuardian;
            g.GetComponent<LightSensitive>().tiempoActivacion = 0.5f;
        }, typeof(RequiereLumiCerca)).GetComponent<RequiereLumiCerca>();
        var p = Punto("P", 0f, 2f);
        var q = Punto("Q", 0.9f, 3f);   // la araña, en el borde de su red, lo custodia
        var sp = p.GetComponent<LightSensitive>();
        // Llama and LuzLlama are not created here, so RequiereLumiCerca builds them.
        Transform llama = p.transform.Find("Llama");
        var luzLlama = llama.Find("LuzLlama").GetComponent<Light2D>();
        // The mouse points at world origin, so the beam is aimed at P.
        Mouse.current.position.Poner(cam.WorldToScreenPoint(Vector3.zero));

        float fuera = 0f, primera = 0f, ultima = 0f;
        // Each step records how far the spider ever strays from its web. While the flame is
        // visible, it also records the flame's first and latest intensity.
        void Paso()
        {
            Motor.Paso();
            fuera = Mathf.Max(fuera, Vector2.Distance(arana.position, tela.transform.position));
            if (!llama.gameObject.activeSelf) return;
            if (primera == 0f) primera = luzLlama.intensity;
            ultima = luzLlama.intensity;
        }
        while (Time.time < 0.8f) Paso();
        // At 0.8 s P is lit but gains no exposure, because Lumi starts 6 units away.
        Assert.True(sp.IluminadoAhora);   // iluminado, pero Lumi aún lejos
        Assert.Equal(0f, sp.Exposicion01);
        Assert.False(llama.gameObject.activeSelf);

        while (!sp.Activado && Time.time < 6f) Paso();
        Assert.True(sp.Activado);
        // The flame must brighten by more than 0.8 between its first visible frame and activation.
        Assert.True(ultima > primera + 0.8f, $"llama {primera} -> {ultima}");
        // Twelve frames after activation the flame is still shown as a flash; by 7 s it is gone.
        for (int i = 0; i < 12; i++) Paso();
        Assert.True(llama.gameObject.activeSelf);   // destello al activarse
        while (Time.time < 7f) Paso();
        Assert.False(llama.gameObject.activeSelf);
        Assert.Equal((true, false, true, true), (p.LumiCerca, p.GuardianEncima, q.LumiCerca, q.GuardianEncima));
        Assert.False(q.GetComponent<LightSensitive>().Activado);
        Assert.Equal(0f, q.GetComponent<LightSensitive>().Exposicion01);
        // The spider waits at about x=3, the edge of its web nearest Lumi, and never goes beyond
        // radius 3.
        Assert.InRange(arana.position.x, 2.9f, 3.2f);   // espera en el borde de su red más cercano a Lumi
        Assert.InRange(fuera, 0f, 3.001f);
    }

    [Fact]
    public void LasLuciernagasDespiertasVuelanALaFlorYElVaporSeDisuelveDeIzquierdaADerecha()
    {
        // The flower is at x=4; both fireflies start at x=-3 with a 0.1 charge time.
        var flor = Crear("Flor", new Vector2(4f, 0f)).transform;
        LuciernagaPerdida Luciernaga(float y) => Crear("Luciernaga", new Vector2(-3f, y),
            g => g.GetComponent<LightSensitive>().tiempoActivacion = 0.1f, typeof(LuciernagaPerdida)).GetComponent<LuciernagaPerdida>();
        var l = new[] { Luciernaga(0f), Luciernaga(2f) };
        // The fog circles are created at x 2, -2, 0, deliberately out of order, so the burst order
        // checks a left-to-right sort rather than creation order.
        var vapor = Crear("Vapor", Vector2.zero, typeof(CampoNiebla));
        foreach (float x in new[] { 2f, -2f, 0f })
            Crear("Circulo", new Vector2(x, -4f), g => g.transform.SetParent(vapor.transform), typeof(CirculoNiebla));
        var rescate = Crear("Rescate", Vector2.zero, g =>
        {
            var r = g.GetComponent<RescateLuciernagas>();
            r.luciernagas = l;
            r.vapor = vapor.GetComponent<CampoNiebla>();
            r.flor = flor;
            r.spriteEstallido = Dibujo();
        }, typeof(RescateLuciernagas)).GetComponent<RescateLuciernagas>();

        // Lighting one firefly makes it fly while the other stays asleep.
        Luz(l[0]);
        Assert.Equal(LuciernagaPerdida.Estado.Volando, l[0].Fase);
        Assert.Equal(LuciernagaPerdida.Estado.Dormida, l[1].Fase);
        // After 4 s the firefly is orbiting. It moves 0.5 to 2 units in 0.5 s and stays 1.4 to 1.8
        // from the flower.
        Segundos(4f);
        Assert.Equal(LuciernagaPerdida.Estado.Orbitando, l[0].Fase);
        Vector2 antes = l[0].transform.position;
        Segundos(0.5f);
        Assert.InRange(Vector2.Distance(antes, l[0].transform.position), 0.5f, 2f);   // gira alrededor
        Assert.InRange(Vector2.Distance(l[0].transform.position, flor.position), 1.4f, 1.8f);
        Assert.False(rescate.Completado);
        Assert.Empty(Estallidos());

        // Waking the second firefly completes the rescue. The leftmost circle (-2) bursts at once,
        // and all three have burst 0.25 s later.
        Luz(l[1]);
        Assert.True(rescate.Completado);
        Assert.Equal(new[] { -2f }, Estallidos());
        Segundos(0.25f);
        Assert.Equal(new[] { -2f, 0f, 2f }, Estallidos());
        // By 1.85 s the vapour is deactivated and both static instance registries are empty.
        Segundos(1.6f);
        Assert.False(vapor.activeSelf);
        Assert.Empty(CirculoNiebla.Instancias);
        Assert.Empty(CampoNiebla.Instancias);
    }

    [Fact]
    public void AlCompletarLosCristalesPulsanDeIzquierdaADerechaYLaCamaraYLaLuzVanYVuelven()
    {
        var cam = CrearCamara();
        // SeguirCamara is expected to be disabled during the choreography and re-enabled
        // afterwards.
        var seguir = cam.gameObject.AddComponent<SeguirCamara>();
        var luz = Crear("LuzGlobal", Vector2.zero, typeof(Light2D)).GetComponent<Light2D>();
        Crear("Flor", new Vector2(6f, 2f), typeof(FlorHogar));
        Crear("Resolutor", Vector2.zero, typeof(ResolutorNivel));
        // A is at x=3 and B at x=-2. They are lit A first, yet the bursts go left to right, -2
        // then 3.
        var c = new[] { NuevoCristal("A", new Vector2(3f, 0f), 0), NuevoCristal("B", new Vector2(-2f, 1f), 1) };
        Crear("Coreografia", Vector2.zero, g => g.GetComponent<CoreografiaFinal>().spriteMotas = Dibujo(), typeof(CoreografiaFinal));

        // Nothing bursts until every crystal is complete.
        Luz(c[0]);
        Assert.Empty(Estallidos());
        Luz(c[1]);
        Assert.Equal(new[] { -2f }, Estallidos());
        Segundos(0.5f);
        Assert.Equal(new[] { -2f, 3f }, Estallidos());
        // The resting colour is a warm tint scaled by brilloCompletado; while pulsing, the
        // material colour differs from it.
        Color sereno = new Color(1f, 0.9f, 0.55f) * c[0].brilloCompletado;
        Assert.All(c, x => Assert.NotEqual(sereno, x.GetComponent<SpriteRenderer>().sharedMaterial.color));   // pulsan

        Segundos(3.5f);   // sostén en el clímax
        Assert.All(c, x => Assert.Equal(sereno, x.GetComponent<SpriteRenderer>().sharedMaterial.color));
        // The camera drifts 1.2 units toward the flower's direction: (6,2) normalised is (0.949,
        // 0.316), giving (1.138, 0.379).
        Vector2 deriva = new Vector2(6f, 2f).normalized * 1.2f;
        // At the climax the orthographic size is 4.3 (down from 5) and the global light is 1.15.
        Assert.Equal(4.3f, cam.orthographicSize, 2);
        Assert.Equal(deriva.x, cam.transform.position.x, 2);
        Assert.Equal(deriva.y, cam.transform.position.y, 2);
        Assert.Equal(1.15f, luz.intensity, 2);
        Assert.False(seguir.enabled);

        // Four seconds later the camera size, camera position and light are back at 5, (0,0,-10)
        // and 1, and following is on again.
        Segundos(4f);
        Assert.Equal(5f, cam.orthographicSize, 3);
        Assert.Equal(new Vector3(0f, 0f, -10f), cam.transform.position);
        Assert.Equal(1f, luz.intensity, 3);
        Assert.True(seguir.enabled);
    }

    // Regla de la niebla: la que apaga flores duerme un cristal activo y no lo deja recargar; las hojas no.
    [Theory]
    [InlineData(true, EstadoCristal.Dormido)]
    [InlineData(false, EstadoCristal.Activo)]
    public void LaNieblaQueApagaFloresDuermeUnCristalActivoYLasHojasNo(bool apagaFlores, EstadoCristal esperado)
    {
        // The crystal at (1,1) sits 0.5 from the fog circle created at (1.5,1).
        var c = NuevoCristal("C", new Vector2(1f, 1f), 0);
        Luz(c);
        Assert.Equal(EstadoCristal.Activo, c.Estado);
        // apagaFlores is set before activation. With true the active crystal falls asleep; with
        // false it stays active.
        var campo = Crear("Niebla", Vector2.zero, g => g.GetComponent<CampoNiebla>().apagaFlores = apagaFlores, typeof(CampoNiebla));
        Crear("Circulo", new Vector2(1.5f, 1f), g => g.transform.SetParent(campo.transform), typeof(CirculoNiebla));
        Luz(c);
        Assert.Equal(esperado, c.Estado);
        Assert.Single(Sonidos(), n => n.StartsWith("NotaCristal"));   // bajo la niebla no vuelve a cargarse
    }

    // Regla del orden, en el resolutor del nivel y en la constelación (caminos distintos).
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void UnCristalFueraDeOrdenDuermeATodosYTrasCompletarSeIgnora(bool constelacion)
    {
        var go = Crear("Puzzle", Vector2.zero, constelacion ? typeof(ConstelacionCristales) : typeof(ResolutorNivel));
        // The parent is used only for the constellation case; otherwise the crystals are
        // parentless and count for the resolver.
        Transform padre = constelacion ? go.transform : null;
        var c = new[]
        {
            NuevoCristal("C0", new Vector2(-2f, 0f), 0, padre: padre),
            NuevoCristal("C1", new Vector2(2f, 0f), 1, padre: padre),
            NuevoCristal("C2", new Vector2(0f, 2f), 2, padre: padre),
        };
        foreach (var x in c) x.GetComponent<LightSensitive>().permanente = false;   // se apaga sin luz y puede volver a cargarse
        int fallos = 0, completas = 0;
        var k = go.GetComponent<ConstelacionCristales>();
        var r = go.GetComponent<ResolutorNivel>();
        if (constelacion)
        {
            k.cristales = c;
            k.requiereOrden = true;
            k.alFallarSecuencia.AddListener(() => fallos++);
            k.alCompletar.AddListener(() => completas++);
        }
        else
        {
            r.requiereOrden = true;
            r.alFallarSecuencia.AddListener(() => fallos++);
            r.alCompletarTodas.AddListener(() => completas++);
        }
        // A local function reads whichever component is under test.
        bool Completado() => constelacion ? k.Completado : r.Completado;

        Luz(c[0]);
        Assert.Equal(EstadoCristal.Activo, c[0].Estado);
        // Lighting C2 while C1 is unlit is out of order. It fires one failure and puts every
        // crystal back to sleep, including the already-active C0.
        Luz(c[2]);
        Assert.Equal(1, fallos);
        Assert.All(c, x => Assert.Equal(EstadoCristal.Dormido, x.Estado));
        Assert.False(Completado());

        // Lighting in order completes the puzzle. The later lights on C1 and C0 change nothing, so
        // failures and completions both stay at 1.
        foreach (var x in c) Luz(x);
        Assert.True(Completado());
        Assert.All(c, x => Assert.Equal(EstadoCristal.Completado, x.Estado));
        Luz(c[1]);
        Luz(c[0]);
        Assert.Equal((1, 1), (fallos, completas));
        Assert.All(c, x => Assert.Equal(EstadoCristal.Completado, x.Estado));
    }
}
