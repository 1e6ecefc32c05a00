// Stand-in of Unity's Input System (not the game's code): the devices and controls the scripts
// read, with `.current`. A test or the example presses, releases and moves them with Pulsar,
// Soltar and Poner (not Unity's API); a press counts as wasPressedThisFrame in the next frame only.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        static readonly List<InputDevice> _dispositivos = new List<InputDevice>();

        public static T AddDevice<T>() where T : InputDevice, new()
        {
            var d = new T();
            _dispositivos.Add(d);
            d.HacerActual();
            return d;
        }

        public static void RemoveDevice(InputDevice d)
        {
            _dispositivos.Remove(d);
            d.Quitar();
        }

        /// <summary>
        /// This is not Unity API. It removes every device and adds a fresh Keyboard and Mouse, so
        /// Gamepad.current and Touchscreen.current stay null until a test adds them again.
        /// </summary>
        internal static void Reiniciar()
        {
            foreach (InputDevice d in _dispositivos.ToArray()) RemoveDevice(d);
            AddDevice<Keyboard>();
            AddDevice<Mouse>();
        }
    }

    public abstract class InputDevice
    {
        internal abstract void HacerActual();
        internal abstract void Quitar();
    }

    public class InputControl { }

    public class AxisControl : InputControl
    {
        protected float _valor;
        public float ReadValue() => _valor;
        public virtual void Poner(float valor) => _valor = valor;
    }

    public class ButtonControl : AxisControl
    {
        int _framePulsado = -1;
        public bool isPressed => _valor >= 0.5f;
        public bool wasPressedThisFrame => isPressed && _framePulsado == Time.frameCount;

        public override void Poner(float valor)
        {
            bool antes = isPressed;
            _valor = valor;
            // El cambio se ve en el frame siguiente, el primero que lo lee.
            if (!antes && isPressed) _framePulsado = Time.frameCount + 1;
        }
        public void Pulsar() => Poner(1f);
        public void Soltar() => Poner(0f);
    }

    public class Vector2Control : InputControl
    {
        protected Vector2 _valor;
        public virtual Vector2 ReadValue() => _valor;
        public virtual void Poner(Vector2 valor) => _valor = valor;
    }

    // Movimiento de un solo frame: lo puesto se lee en el frame siguiente y después vuelve a cero.
    public class DeltaControl : Vector2Control
    {
        int _frame = -1;
        public override Vector2 ReadValue() => _frame == Time.frameCount ? _valor : Vector2.zero;
        public override void Poner(Vector2 valor) { _valor = valor; _frame = Time.frameCount + 1; }
    }

    /// <summary>
    /// The value comes back exactly as set, with no dead zone; Unity's gamepad sticks pass their
    /// value through a stick dead-zone processor.
    /// </summary>
    public class StickControl : Vector2Control { }

    public class KeyControl : ButtonControl { }

    public class TouchControl : InputControl
    {
        public ButtonControl press { get; } = new ButtonControl();
        public Vector2Control position { get; } = new Vector2Control();
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; private set; }
        internal override void HacerActual() => current = this;
        internal override void Quitar() { if (current == this) current = null; }

        public KeyControl spaceKey { get; } = new KeyControl();
        public KeyControl leftShiftKey { get; } = new KeyControl();
        public KeyControl leftCtrlKey { get; } = new KeyControl();
        public KeyControl leftArrowKey { get; } = new KeyControl();
        public KeyControl rightArrowKey { get; } = new KeyControl();
        public KeyControl upArrowKey { get; } = new KeyControl();
        public KeyControl downArrowKey { get; } = new KeyControl();
        public KeyControl hKey { get; } = new KeyControl();
        public KeyControl f9Key { get; } = new KeyControl();
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; private set; }
        internal override void HacerActual() => current = this;
        internal override void Quitar() { if (current == this) current = null; }

        public Vector2Control position { get; } = new Vector2Control();
        public DeltaControl delta { get; } = new DeltaControl();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; private set; }
        internal override void HacerActual() => current = this;
        internal override void Quitar() { if (current == this) current = null; }

        public StickControl leftStick { get; } = new StickControl();
        public StickControl rightStick { get; } = new StickControl();
        public ButtonControl leftTrigger { get; } = new ButtonControl();
        public ButtonControl rightTrigger { get; } = new ButtonControl();
        public ButtonControl buttonEast { get; } = new ButtonControl();
        public ButtonControl selectButton { get; } = new ButtonControl();

        /// <summary>Velocidades de los motores que se le dieron (no es API de Unity).</summary>
        public float VelocidadBaja { get; private set; }
        public float VelocidadAlta { get; private set; }
        /// <summary>
        /// This only records the two speeds for a test to read back, whereas Unity's Gamepad sends
        /// them to the device's motors.
        /// </summary>
        public void SetMotorSpeeds(float lowFrequency, float highFrequency) { VelocidadBaja = lowFrequency; VelocidadAlta = highFrequency; }
    }

    public class Touchscreen : InputDevice
    {
        public static Touchscreen current { get; private set; }
        internal override void HacerActual() => current = this;
        internal override void Quitar() { if (current == this) current = null; }

        public TouchControl primaryTouch { get; } = new TouchControl();
    }
}
