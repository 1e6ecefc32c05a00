// Stand-in of the Unity engine (not the game's code): objects, components, transforms and
// behaviours, with the lifecycle the engine gives them (see Motor.cs for the frame loop).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Objects, components, transforms and behaviours keep their state in plain fields.
    /// Registration, destruction, activation messages and scene changes are handed to Motor. A
    /// GameObject starts with its Transform as its first component, and a UI requirement swaps that
    /// Transform for a RectTransform in the same slot.
    /// </summary>
    public enum FindObjectsSortMode { None, InstanceID }
    public enum HideFlags { None = 0, HideInHierarchy = 1, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int _siguienteId;
        internal readonly int _id = ++_siguienteId;
        internal bool _destruido;
        string _nombre = "";

        public virtual string name { get => _nombre; set => _nombre = value; }
        public HideFlags hideFlags { get; set; }

        static bool EsNulo(Object o) => ReferenceEquals(o, null) || o._destruido;
        public static bool operator ==(Object a, Object b) => EsNulo(a) ? EsNulo(b) : !EsNulo(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !EsNulo(o);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && _destruido;
        public override int GetHashCode() => _id;
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object o) => Motor.Destruir(o, 0f);
        public static void Destroy(Object o, float t) => Motor.Destruir(o, t);
        /// <summary>
        /// Unity honours this only for root objects and warns otherwise, but here any object or
        /// component moves its whole root into the persistent scene.
        /// </summary>
        public static void DontDestroyOnLoad(Object o)
        {
            GameObject go = o is Component c ? c.gameObject : o as GameObject;
            if (go != null) go.transform.root.gameObject._escena = Motor.EscenaPersistente;
        }

        public static T FindFirstObjectByType<T>() where T : Object => Motor.Buscar<T>().FirstOrDefault();
        /// <summary>
        /// The sort mode is ignored, so results are not put in InstanceID order as Unity does; they
        /// come in whatever order Motor.Buscar yields.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode orden) where T : Object => Motor.Buscar<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _componentes = new List<Component>();
        internal bool _activoPropio = true;
        internal Scene _escena;
        Transform _transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _escena = SceneManager.GetActiveScene();
            _transform = new Transform();
            _transform._gameObject = this;
            _componentes.Add(_transform);
            Motor.Registrar(this);
            if (components != null) foreach (Type t in components) AddComponent(t);
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public Scene scene => _transform.root.gameObject._escena;
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string t) => tag == t;
        public bool activeSelf => _activoPropio;
        public bool activeInHierarchy => !_destruido && _activoPropio && (_transform._padre == null || _transform._padre.gameObject.activeInHierarchy);

        /// <summary>
        /// Only exact names match here, whereas Unity follows a name containing '/' as a path
        /// through the hierarchy.
        /// </summary>
        public static GameObject Find(string nombre) => Motor.Objetos().FirstOrDefault(g => g.activeInHierarchy && g.name == nombre);

        public void SetActive(bool valor)
        {
            if (_activoPropio == valor) return;
            var antes = Motor.ComponentesEnArbol(this).Where(c => c.gameObject.activeInHierarchy).ToList();
            _activoPropio = valor;
            if (!valor)
            {
                foreach (Component c in antes) Motor.AlDesactivarObjeto(c);
            }
            else
            {
                foreach (Component c in Motor.ComponentesEnArbol(this).ToList())
                    if (c.gameObject.activeInHierarchy && !antes.Contains(c)) Motor.AlActivarObjeto(c);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>
        /// No DisallowMultipleComponent check is made, so a second copy of such a component is
        /// added where Unity would refuse it.
        /// </summary>
        public Component AddComponent(Type tipo)
        {
            foreach (RequireComponent rc in tipo.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type requerido in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                {
                    if (requerido == null) continue;
                    if (requerido == typeof(RectTransform) || requerido == typeof(Transform)) AsegurarRectTransform(requerido);
                    else if (GetComponent(requerido) == null) AddComponent(requerido);
                }
            if (tipo == typeof(RectTransform)) { AsegurarRectTransform(tipo); return _transform; }
            var c = (Component)Activator.CreateInstance(tipo, true);
            c._gameObject = this;
            Motor.ValoresPorDefecto(c);
            _componentes.Add(c);
            if (activeInHierarchy) Motor.AlActivarObjeto(c);
            return c;
        }

        // Los componentes de UI cambian el Transform por un RectTransform, como en Unity.
        void AsegurarRectTransform(Type requerido)
        {
            if (requerido != typeof(RectTransform) || _transform is RectTransform) return;
            var rt = new RectTransform();
            rt._gameObject = this;
            rt.CopiarDe(_transform);
            _componentes[_componentes.IndexOf(_transform)] = rt;
            _transform = rt;
        }

        internal void QuitarComponente(Component c) => _componentes.Remove(c);

        public T GetComponent<T>() => _componentes.Where(c => !c._destruido).OfType<T>().FirstOrDefault();
        public Component GetComponent(Type t) => _componentes.FirstOrDefault(c => !c._destruido && t.IsInstanceOfType(c));
        public T GetComponentInChildren<T>(bool includeInactive = false) => _transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _transform.GetComponentInParent<T>();
    }

    public class Component : Object
    {
        internal GameObject _gameObject;
        public GameObject gameObject => _gameObject;
        public virtual Transform transform => _gameObject.transform;
        public override string name { get => _gameObject.name; set => _gameObject.name = value; }
        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
        public bool CompareTag(string t) => _gameObject.CompareTag(t);

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(Type t) => _gameObject.GetComponent(t);
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
            => Motor.ComponentesEnArbol(_gameObject).Where(c => includeInactive || c.gameObject.activeInHierarchy).OfType<T>().ToArray();
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t._padre)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
        bool _habilitado = true;
        internal bool _despierto;
        public bool enabled
        {
            get => _habilitado;
            set
            {
                if (_habilitado == value) return;
                _habilitado = value;
                if (_despierto && gameObject.activeInHierarchy && !_destruido)
                    Motor.Mensaje(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _iniciado;
        public Coroutine StartCoroutine(IEnumerator rutina) => Motor.IniciarCorrutina(this, rutina);
        public void StopCoroutine(Coroutine c) { if (c != null) c._parada = true; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T so = (T)Activator.CreateInstance(typeof(T), true);
            Motor.ValoresPorDefecto(so);
            Motor.Mensaje(so, "Awake");
            Motor.Mensaje(so, "OnEnable");
            return so;
        }
    }

    public sealed class Coroutine
    {
        internal IEnumerator _rutina;
        internal MonoBehaviour _dueno;
        internal bool _parada, _terminada;
        internal Coroutine _espera;
        internal float _hasta, _hastaReal;
        internal int _frameEspera;
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float _segundos;
        public WaitForSeconds(float seconds) { _segundos = seconds; }
    }
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal float _segundos;
        public WaitForSecondsRealtime(float time) { _segundos = time; }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _padre;
        internal readonly List<Transform> _hijos = new List<Transform>();
        Vector3 _posLocal;
        Quaternion _rotLocal = Quaternion.identity;
        Vector3 _escalaLocal = Vector3.one;

        public override Transform transform => this;

        internal void CopiarDe(Transform o)
        {
            _posLocal = o._posLocal; _rotLocal = o._rotLocal; _escalaLocal = o._escalaLocal;
            _padre = o._padre;
            if (_padre != null) _padre._hijos[_padre._hijos.IndexOf(o)] = this;
            foreach (Transform h in o._hijos) { h._padre = this; _hijos.Add(h); }
        }

        public Vector3 localPosition { get => _posLocal; set => _posLocal = value; }
        public Quaternion localRotation { get => _rotLocal; set => _rotLocal = value; }
        public Vector3 localScale { get => _escalaLocal; set => _escalaLocal = value; }

        public Vector3 position
        {
            get => _padre == null ? _posLocal : _padre.TransformPoint(_posLocal);
            set => _posLocal = _padre == null ? value : _padre.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _padre == null ? _rotLocal : _padre.rotation * _rotLocal;
            set => _rotLocal = _padre == null ? value : Quaternion.Inverse(_padre.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => _padre == null ? _escalaLocal : Vector3.Scale(_padre.lossyScale, _escalaLocal);

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 enPadre = _posLocal + _rotLocal * Vector3.Scale(_escalaLocal, p);
            return _padre == null ? enPadre : _padre.TransformPoint(enPadre);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 enPadre = _padre == null ? p : _padre.InverseTransformPoint(p);
            Vector3 d = Quaternion.Inverse(_rotLocal) * (enPadre - _posLocal);
            return new Vector3(Dividir(d.x, _escalaLocal.x), Dividir(d.y, _escalaLocal.y), Dividir(d.z, _escalaLocal.z));
        }
        static float Dividir(float a, float b) => b == 0f ? 0f : a / b;

        public void Rotate(float x, float y, float z) => _rotLocal = _rotLocal * Quaternion.Euler(x, y, z);

        public Transform parent { get => _padre; set => SetParent(value, true); }
        public Transform root => _padre == null ? this : _padre.root;
        public int childCount => _hijos.Count;
        public Transform GetChild(int i) => _hijos[i];
        public IEnumerator GetEnumerator() => _hijos.ToList().GetEnumerator();

        public void SetParent(Transform nuevo) => SetParent(nuevo, true);
        public void SetParent(Transform nuevo, bool worldPositionStays)
        {
            Vector3 pos = position; Quaternion rot = rotation; Vector3 esc = lossyScale;
            bool activoAntes = gameObject.activeInHierarchy;
            _padre?._hijos.Remove(this);
            _padre = nuevo;
            nuevo?._hijos.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ep = _padre == null ? Vector3.one : _padre.lossyScale;
                _escalaLocal = new Vector3(Dividir(esc.x, ep.x), Dividir(esc.y, ep.y), Dividir(esc.z, ep.z));
            }
            if (activoAntes != gameObject.activeInHierarchy) Motor.CambioDeActividad(gameObject, activoAntes);
        }
        /// <summary>
        /// A root transform is left where it is, whereas Unity moves it to the top of its scene.
        /// </summary>
        public void SetAsFirstSibling() { if (_padre == null) return; _padre._hijos.Remove(this); _padre._hijos.Insert(0, this); }

        public Transform Find(string ruta)
        {
            Transform t = this;
            foreach (string parte in ruta.Split('/'))
            {
                t = t._hijos.FirstOrDefault(h => !h._destruido && h.gameObject.name == parte);
                if (t == null) return null;
            }
            return t;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type t0) { m_Type0 = t0; }
        public RequireComponent(Type t0, Type t1) { m_Type0 = t0; m_Type1 = t1; }
        public RequireComponent(Type t0, Type t1, Type t2) { m_Type0 = t0; m_Type1 = t1; m_Type2 = t2; }
    }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
        public int order { get; set; }
    }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    /// <summary>
    /// Unlike Unity's attributes, which keep the tooltip, header and range they are given, these
    /// drop their arguments.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
}
