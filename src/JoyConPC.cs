using System;
using HidSharp;
using UnityEngine;

/// <summary>
/// Par de Joy-Con conectado al PC por Bluetooth, leído como HID con HidSharp.
/// <br>Al abrir cada mando le pide la IMU (subcomando 0x40) y el informe completo 0x30
/// (subcomando 0x03); de cada 0x30 toma los botones y las tres muestras del giroscopio.</br>
/// <br>Guiñada y cabeceo se integran desde el último Recentrar(): no hay orientación absoluta.</br>
/// </summary>
public static class JoyConPC
{
    /// <summary>Botones con los bits reales del informe 0x30: byte 3 (derecho), 4 (compartido) y 5 (izquierdo).</summary>
    [Flags]
    public enum Boton
    {
        Ninguno = 0,
        Y = 0x01, X = 0x02, B = 0x04, A = 0x08, R = 0x40, ZR = 0x80,
        Menos = 0x01 << 8, Mas = 0x02 << 8, Home = 0x10 << 8, Captura = 0x20 << 8,
        Abajo = 0x01 << 16, Arriba = 0x02 << 16, Derecha = 0x04 << 16, Izquierda = 0x08 << 16,
        L = 0x40 << 16, ZL = 0x80 << 16,
    }

    const int VendorNintendo = 0x057E;
    const int ProductoIzquierdo = 0x2006;
    const int ProductoDerecho = 0x2007;
    /// <summary>
    /// Gyro at ±2000 °/s with the 15% headroom of the LSM6DS3: 4588/65535 ≈ 0.070 °/s per unit.
    /// The same scale on both controllers (and in the stand-in that encodes the samples).
    /// </summary>
    public const float GradosPorUnidad = 4588f / 65535f;
    /// <summary>Each 0x30 report carries three IMU samples taken 5 ms apart (one report every 15 ms).</summary>
    const float PasoMuestra = 0.005f;
    const float IntervaloBusqueda = 1f;
    /// <summary>Cap of reports drained per call, so a flooded stream can never hold a frame.</summary>
    const int MaxInformesPorLlamada = 32;

    static DeviceList _dispositivos;
    static float _ultimaBusqueda = float.NegativeInfinity;
    static bool _errorAvisado;

    /// <summary>
    /// Lista de dispositivos HID donde se buscan los mandos. Por defecto <c>DeviceList.Local</c>,
    /// pedida solo al usarse; cambiarla cierra los mandos abiertos y fuerza una búsqueda inmediata.
    /// </summary>
    public static DeviceList Dispositivos
    {
        get
        {
            if (_dispositivos == null) _dispositivos = DeviceList.Local;
            return _dispositivos;
        }
        set
        {
            Izquierdo?.Cerrar();
            Derecho?.Cerrar();
            Izquierdo = null;
            Derecho = null;
            _dispositivos = value;
            _ultimaBusqueda = float.NegativeInfinity;
            _errorAvisado = false;
        }
    }

    /// <summary>Mando izquierdo (linterna), o null si no está abierto.</summary>
    public static Mando Izquierdo { get; private set; }
    /// <summary>Mando derecho (viento), o null si no está abierto.</summary>
    public static Mando Derecho { get; private set; }
    /// <summary>Los dos mandos están abiertos.</summary>
    public static bool ParListo => Izquierdo != null && Derecho != null;

    /// <summary>
    /// Se llama cada frame (a veces dos): lee los informes ya llegados y, mientras falte un mando,
    /// lo busca como mucho una vez por segundo.
    /// </summary>
    public static void Actualizar()
    {
        float ahora = Time.realtimeSinceStartup;
        if (!ParListo)
        {
            // A clock that went backwards (a restarted host) also allows a search.
            float transcurrido = ahora - _ultimaBusqueda;
            if (transcurrido >= IntervaloBusqueda || transcurrido < 0f)
            {
                _ultimaBusqueda = ahora;
                Buscar();
            }
        }
        if (Izquierdo != null && !Izquierdo.Leer(ahora)) Izquierdo = null;
        if (Derecho != null && !Derecho.Leer(ahora)) Derecho = null;
    }

    static void Buscar()
    {
        try
        {
            if (Izquierdo == null) Izquierdo = Abrir(ProductoIzquierdo, true);
            if (Derecho == null) Derecho = Abrir(ProductoDerecho, false);
        }
        catch (Exception e)
        {
            // Without a usable HID layer the game falls back to the gamepad; warn only once.
            if (!_errorAvisado) Debug.Log("[Lumi] No se pueden buscar los Joy-Con: " + e.Message);
            _errorAvisado = true;
        }
    }

    static Mando Abrir(int producto, bool izquierdo)
    {
        foreach (HidDevice dispositivo in Dispositivos.GetHidDevices(VendorNintendo, producto))
        {
            HidStream flujo = null;
            try
            {
                flujo = dispositivo.Open();
                // Short timeouts: a read with nothing pending must not hold the frame.
                flujo.ReadTimeout = 1;
                flujo.WriteTimeout = 100;
                Mando mando = new Mando(flujo, izquierdo);
                mando.Configurar(Time.realtimeSinceStartup);
                Debug.Log("[Lumi] Joy-Con " + (izquierdo ? "izquierdo" : "derecho") + " conectado.");
                return mando;
            }
            catch (Exception)
            {
                flujo?.Dispose();   // ocupado por otro programa o a medio conectar: se prueba el siguiente
            }
        }
        return null;
    }

    /// <summary>Un Joy-Con abierto: botones y giro integrado desde su último Recentrar().</summary>
    public sealed class Mando
    {
        readonly HidStream _flujo;
        readonly byte[] _informe;
        byte _paquete;
        bool _recibido;
        float _ultimaConfiguracion;

        public bool EsIzquierdo { get; }
        /// <summary>Botones mantenidos según el último informe.</summary>
        public Boton Botones { get; private set; }
        /// <summary>Grados girado desde el último Recentrar(); positivo = a la derecha.</summary>
        public float Guinada { get; private set; }
        /// <summary>
        /// Grados inclinado desde el último Recentrar(); positivo = punta hacia ABAJO, como lo da la IMU
        /// (EntradaJoyCon lo niega para que inclinar hacia arriba suba el apuntado).
        /// </summary>
        public float Cabeceo { get; private set; }
        /// <summary>Velocidad angular de la última muestra en °/s: x guiñada, y cabeceo, z alabeo.</summary>
        public Vector3 Giro { get; private set; }

        internal Mando(HidStream flujo, bool izquierdo)
        {
            _flujo = flujo;
            EsIzquierdo = izquierdo;
            _informe = new byte[Math.Max(49, flujo.Device.GetMaxInputReportLength())];
        }

        /// <summary>¿Está mantenido alguno de esos botones?</summary>
        public bool Pulsado(Boton boton) => (Botones & boton) != 0;

        /// <summary>La orientación actual pasa a ser el centro.</summary>
        public void Recentrar()
        {
            Guinada = 0f;
            Cabeceo = 0f;
        }

        /// <summary>Activa la IMU y pide el informe 0x30 (sin esperar las respuestas 0x21).</summary>
        internal void Configurar(float ahora)
        {
            _ultimaConfiguracion = ahora;
            EnviarSubcomando(0x40, 0x01);
            EnviarSubcomando(0x03, 0x30);
        }

        void EnviarSubcomando(byte subcomando, byte argumento)
        {
            byte[] salida = new byte[Math.Max(49, _flujo.Device.GetMaxOutputReportLength())];
            salida[0] = 0x01;
            salida[1] = _paquete;
            _paquete = (byte)((_paquete + 1) & 0x0F);
            // Neutral rumble for both motors, so the command does not buzz.
            salida[2] = 0x00; salida[3] = 0x01; salida[4] = 0x40; salida[5] = 0x40;
            salida[6] = 0x00; salida[7] = 0x01; salida[8] = 0x40; salida[9] = 0x40;
            salida[10] = subcomando;
            salida[11] = argumento;
            _flujo.Write(salida);
        }

        /// <summary>Vacía los informes ya llegados. Devuelve false si el flujo falló (mando perdido).</summary>
        internal bool Leer(float ahora)
        {
            try
            {
                // A controller still busy at connection may miss a subcommand: ask again each second.
                if (!_recibido && ahora - _ultimaConfiguracion >= IntervaloBusqueda) Configurar(ahora);
                for (int i = 0; i < MaxInformesPorLlamada; i++)
                {
                    int leidos = _flujo.Read(_informe);
                    if (leidos <= 0) break;
                    if (leidos >= 49 && _informe[0] == 0x30) Procesar(_informe);
                }
            }
            catch (TimeoutException)
            {
                // nada más por ahora
            }
            catch (Exception e)
            {
                // IOException and the like: the controller went away; it is looked for again.
                Debug.Log("[Lumi] Joy-Con " + (EsIzquierdo ? "izquierdo" : "derecho") + " perdido: " + e.Message);
                Cerrar();
                return false;
            }
            return true;
        }

        void Procesar(byte[] r)
        {
            _recibido = true;
            Botones = (Boton)(r[3] | r[4] << 8 | r[5] << 16);
            // Held like a pointer, top end at the screen: yaw turns about the face axis (gyro 3),
            // pitch about the width (gyro 2), roll along the body (gyro 1). The IMU sits mirrored
            // in the right controller, so its gyro 2 and 3 come with the opposite sign.
            float signo = EsIzquierdo ? 1f : -1f;
            float guinada = 0f, cabeceo = 0f, alabeo = 0f;
            for (int m = 0; m < 3; m++)
            {
                int o = 19 + m * 12;   // gyro 1..3 of sample m, after its accelerometer xyz
                float g1 = (short)(r[o] | r[o + 1] << 8) * GradosPorUnidad;
                float g2 = (short)(r[o + 2] | r[o + 3] << 8) * GradosPorUnidad;
                float g3 = (short)(r[o + 4] | r[o + 5] << 8) * GradosPorUnidad;
                guinada = -g3 * signo;
                cabeceo = g2 * signo;
                alabeo = g1;
                Guinada += guinada * PasoMuestra;
                Cabeceo += cabeceo * PasoMuestra;
            }
            Giro = new Vector3(guinada, cabeceo, alabeo);
        }

        internal void Cerrar()
        {
            try { _flujo.Dispose(); }
            catch (Exception) { /* ya estaba roto */ }
        }
    }
}
