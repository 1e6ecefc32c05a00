// Stand-in of the Unity engine (not the game's code). Motor is the small host API (not Unity's)
// that plays the engine's part: it steps frames (Start, FixedUpdate with Rigidbody2D, Update,
// coroutines, LateUpdate, deferred Destroy, scene loads) and holds the scenes of the build.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public static class Motor
    {
        static readonly List<GameObject> _objetos = new List<GameObject>();
        static readonly List<Coroutine> _corrutinas = new List<Coroutine>();
        static readonly List<(Object obj, float cuando)> _porDestruir = new List<(Object, float)>();
        static readonly List<(string nombre, Action construir)> _escenas = new List<(string, Action)>();
        static readonly Dictionary<(Type, string), MethodInfo> _metodos = new Dictionary<(Type, string), MethodInfo>();
        static float _acumuladoFijo;
        static int _escenaPendiente = -1;

        internal static Scene EscenaActiva = new Scene("", -1);
        internal static readonly Scene EscenaPersistente = new Scene("DontDestroyOnLoad", -1);

        /// <summary>Nombres de las escenas del build, en orden.</summary>
        public static IReadOnlyList<string> Escenas => _escenas.Select(e => e.nombre).ToList();

        /// <summary>
        /// Motor nuevo: destruye todo lo que había (con OnDisable/OnDestroy), pone el tiempo a cero, la
        /// pantalla a 1920x1080, un teclado y un ratón conectados y ningún mando. Las escenas dadas forman
        /// el build (sin contenido) y la primera queda activa.
        /// </summary>
        public static void Reiniciar(params string[] escenas)
        {
            foreach (GameObject go in _objetos.ToList()) DestruirYa(go);
            _objetos.Clear(); _corrutinas.Clear(); _porDestruir.Clear(); _escenas.Clear();
            _escenaPendiente = -1; _acumuladoFijo = 0f;
            Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = Time.realtimeSinceStartup = 0f;
            Time.timeScale = 1f; Time.frameCount = 0;
            Screen.SetResolution(1920, 1080, true);
            Random.InitState(0);
            InputSystem.InputSystem.Reiniciar();
            foreach (string e in escenas) _escenas.Add((e, null));
            EscenaActiva = new Scene(escenas.Length > 0 ? escenas[0] : "", escenas.Length > 0 ? 0 : -1);
        }

        /// <summary>Añade una escena al build; <paramref name="construir"/> crea sus objetos al cargarla.</summary>
        public static void AgregarEscena(string nombre, Action construir) => _escenas.Add((nombre, construir));

        internal static void PedirEscena(int indice)
        {
            if (indice < 0 || indice >= _escenas.Count) throw new ArgumentException("Escena " + indice + " fuera del build");
            _escenaPendiente = indice;
        }

        /// <summary>Avanza los frames que quepan en esos segundos de tiempo real.</summary>
        public static void Avanzar(float segundos, float dt = 1f / 60f)
        {
            int n = Mathf.Max(1, Mathf.RoundToInt(segundos / dt));
            for (int i = 0; i < n; i++) Paso(dt);
        }

        /// <summary>Un frame del motor, de <paramref name="dt"/> segundos reales.</summary>
        public static void Paso(float dt = 1f / 60f)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            // Here this advances only by the dt given to Paso, whereas Unity's
            // realtimeSinceStartup follows the wall clock and can change within a frame.
            Time.realtimeSinceStartup = Time.unscaledTime;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;

            foreach (MonoBehaviour mb in Vivos()) IniciarSiFalta(mb);

            _acumuladoFijo += Time.deltaTime;
            float dtFrame = Time.deltaTime;
            // Unity caps the fixed steps per frame through Time.maximumDeltaTime, but this loop
            // does not. For example, a Paso of 1 s at fixedDeltaTime 0.02 runs 50 FixedUpdate
            // rounds.
            while (_acumuladoFijo >= Time.fixedDeltaTime)
            {
                _acumuladoFijo -= Time.fixedDeltaTime;
                // Time.time is left at the frame's time during FixedUpdate, whereas Unity returns
                // Time.fixedTime there.
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (MonoBehaviour mb in Vivos()) if (mb._iniciado) Mensaje(mb, "FixedUpdate");
                foreach (Rigidbody2D rb in Buscar<Rigidbody2D>().ToList()) rb.Integrar(Time.fixedDeltaTime);
            }
            Time.deltaTime = dtFrame;

            foreach (MonoBehaviour mb in Vivos()) if (mb._iniciado) Mensaje(mb, "Update");
            AvanzarCorrutinas();
            foreach (MonoBehaviour mb in Vivos()) if (mb._iniciado) Mensaje(mb, "LateUpdate");

            foreach (var d in _porDestruir.ToList())
                if (d.cuando <= Time.time) { _porDestruir.Remove(d); DestruirYa(d.obj); }

            if (_escenaPendiente >= 0) CargarEscena();
        }

        static void CargarEscena()
        {
            int i = _escenaPendiente;
            _escenaPendiente = -1;
            foreach (GameObject go in _objetos.Where(g => g.transform._padre == null && g._escena.name != EscenaPersistente.name).ToList())
                DestruirYa(go);
            EscenaActiva = new Scene(_escenas[i].nombre, i);
            _escenas[i].construir?.Invoke();
        }

        static List<MonoBehaviour> Vivos() => _objetos.Where(g => g.activeInHierarchy)
            .SelectMany(g => g._componentes).OfType<MonoBehaviour>()
            .Where(m => m.enabled && m._despierto && !m._destruido).ToList();

        static void IniciarSiFalta(MonoBehaviour mb)
        {
            if (mb._iniciado || !mb.enabled || mb._destruido || !mb.gameObject.activeInHierarchy) return;
            mb._iniciado = true;
            object r = Mensaje(mb, "Start");
            if (r is IEnumerator e) mb.StartCoroutine(e);
        }

        // --- Registro y consultas ---------------------------------------------------------------

        internal static void Registrar(GameObject go) => _objetos.Add(go);
        internal static IEnumerable<GameObject> Objetos() => _objetos.Where(g => !g._destruido);

        internal static IEnumerable<T> Buscar<T>() where T : Object
        {
            foreach (GameObject go in _objetos.ToList())
            {
                if (go._destruido || !go.activeInHierarchy) continue;
                if (go is T g) yield return g;
                foreach (Component c in go._componentes.ToList())
                    if (!c._destruido && c is T t) yield return t;
            }
        }

        internal static IEnumerable<Component> ComponentesEnArbol(GameObject go)
        {
            foreach (Component c in go._componentes.ToList()) if (!c._destruido) yield return c;
            foreach (Transform h in go.transform._hijos.ToList())
                foreach (Component c in ComponentesEnArbol(h.gameObject)) yield return c;
        }

        // --- Ciclo de vida ----------------------------------------------------------------------

        internal static object Mensaje(object destino, string nombre)
        {
            Type tipo = destino.GetType();
            if (!_metodos.TryGetValue((tipo, nombre), out MethodInfo m))
            {
                for (Type t = tipo; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(nombre, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                _metodos[(tipo, nombre)] = m;
            }
            if (m == null) return null;
            // The callback's exception propagates out of the frame here, whereas Unity logs it and
            // carries on calling the other scripts.
            try { return m.Invoke(destino, null); }
            catch (TargetInvocationException ex) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); throw; }
        }

        /// <summary>El componente pasa a estar activo en la jerarquía: Awake la primera vez, luego OnEnable.</summary>
        internal static void AlActivarObjeto(Component c)
        {
            if (!(c is Behaviour b) || b._destruido) return;
            if (!b._despierto)
            {
                b._despierto = true;
                Mensaje(b, "Awake");
            }
            if (b.enabled && !b._destruido && b.gameObject.activeInHierarchy) Mensaje(b, "OnEnable");
        }

        internal static void AlDesactivarObjeto(Component c)
        {
            if (!(c is Behaviour b) || !b._despierto) return;
            if (b is MonoBehaviour mb) PararCorrutinas(mb);
            if (b.enabled) Mensaje(b, "OnDisable");
        }

        internal static void CambioDeActividad(GameObject go, bool activoAntes)
        {
            foreach (Component c in ComponentesEnArbol(go).ToList())
                if (activoAntes) AlDesactivarObjeto(c); else AlActivarObjeto(c);
        }

        /// <summary>Valores que el serializador de Unity da a los campos nulos de un objeto nuevo.</summary>
        internal static void ValoresPorDefecto(object o)
        {
            for (Type t = o.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (f.GetValue(o) != null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(o, "");
                    else if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(ft));
                    else if (typeof(Events.UnityEventBase).IsAssignableFrom(ft) && !ft.IsAbstract) f.SetValue(o, Activator.CreateInstance(ft));
                    else if (ft == typeof(AnimationCurve)) f.SetValue(o, new AnimationCurve());
                }
            }
        }

        internal static void Destruir(Object o, float t)
        {
            if (ReferenceEquals(o, null) || o._destruido) return;
            _porDestruir.Add((o, Time.time + t));
        }

        internal static void DestruirYa(Object o)
        {
            if (ReferenceEquals(o, null) || o._destruido) return;
            if (o is GameObject go)
            {
                foreach (Transform h in go.transform._hijos.ToList()) DestruirYa(h.gameObject);
                foreach (Component c in go._componentes.ToList()) DestruirComponente(c, go.activeInHierarchy);
                go._destruido = true;
                go.transform._padre?._hijos.Remove(go.transform);
                _objetos.Remove(go);
            }
            else if (o is Transform tr) DestruirYa(tr.gameObject);
            else if (o is Component c)
            {
                DestruirComponente(c, c.gameObject.activeInHierarchy);
                c.gameObject.QuitarComponente(c);
            }
            else o._destruido = true;
        }

        static void DestruirComponente(Component c, bool activo)
        {
            if (c._destruido) return;
            if (c is Behaviour b && b._despierto)
            {
                if (activo) AlDesactivarObjeto(b);
                if (b is MonoBehaviour mb) PararCorrutinas(mb);
                Mensaje(b, "OnDestroy");
            }
            c._destruido = true;
        }

        // --- Corrutinas -------------------------------------------------------------------------

        internal static Coroutine IniciarCorrutina(MonoBehaviour dueno, IEnumerator rutina)
        {
            var c = new Coroutine { _rutina = rutina, _dueno = dueno };
            _corrutinas.Add(c);
            Mover(c);
            return c;
        }

        internal static void PararCorrutinas(MonoBehaviour mb)
        {
            foreach (Coroutine c in _corrutinas) if (c._dueno == (object)mb) c._parada = true;
        }

        // Ejecuta la corrutina hasta su siguiente yield y anota qué espera.
        static void Mover(Coroutine c)
        {
            if (c._parada || c._terminada) return;
            if (!c._rutina.MoveNext()) { c._terminada = true; return; }
            object y = c._rutina.Current;
            // Only WaitForSeconds, WaitForSecondsRealtime and Coroutine are understood. Any other
            // yielded value, including WaitForFixedUpdate, WaitForEndOfFrame or a nested
            // IEnumerator, just resumes after the next frame's Update. In Unity these wait for the
            // physics step or end of frame, or run the enumerator as a nested coroutine.
            c._hasta = y is WaitForSeconds w ? Time.time + w._segundos : float.MinValue;
            c._hastaReal = y is WaitForSecondsRealtime wr ? Time.unscaledTime + wr._segundos : float.MinValue;
            c._espera = y as Coroutine;
            c._frameEspera = Time.frameCount;
        }

        static void AvanzarCorrutinas()
        {
            foreach (Coroutine c in _corrutinas.ToList())
            {
                if (c._parada || c._terminada || c._frameEspera >= Time.frameCount) continue;
                if (Time.time < c._hasta || Time.unscaledTime < c._hastaReal) continue;
                if (c._espera != null && !(c._espera._terminada || c._espera._parada)) continue;
                Mover(c);
            }
            _corrutinas.RemoveAll(c => c._parada || c._terminada);
        }
    }
}
