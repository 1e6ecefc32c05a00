// Stand-in of the Joy-Con controllers for the tests and the example; not the game's code.
using System.IO;
using HidSharp;
using UnityEngine;

/// <summary>
/// Un Joy-Con simulado (vendor 0x057E, producto 0x2006 izquierdo / 0x2007 derecho). Atiende los
/// subcomandos de la IMU y del modo de informe y, una vez pedido el modo 0x30, su flujo entrega un informe 0x30 cada 15 ms
/// de <c>Time.realtimeSinceStartup</c> con los botones y el giro que fija el test.
/// </summary>
public sealed class JoyConSimulado : HidDevice
{
    /// <summary>Same raw→°/s scale as JoyConPC: ±2000 °/s with 15% headroom, 4588/65535 per unit.</summary>
    public const float GradosPorUnidad = 4588f / 65535f;
    public const int LongitudInforme = 49;

    public bool EsIzquierdo { get; }
    public bool Enchufado { get; internal set; }
    /// <summary>Botones mantenidos; se copian tal cual a los bytes 3..5 de cada informe.</summary>
    public BotonSimulado Botones { get; set; }
    /// <summary>
    /// Giro del mando en °/s: x guiñada (+ a la derecha), y cabeceo (+ punta hacia ARRIBA),
    /// z alabeo (+ hacia la derecha). Se codifica en las tres muestras del giroscopio.
    /// </summary>
    public Vector3 GiroGradosPorSegundo { get; set; }
    public bool ImuActivada { get; private set; }
    /// <summary>Modo de informe pedido con el subcomando 0x03 (0 = ninguno desde que se abrió).</summary>
    public byte ModoInforme { get; private set; }
    /// <summary>Informes 0x30 entregados desde que se pidió el modo.</summary>
    public int InformesEntregados { get; private set; }

    double _inicioInformes;

    public JoyConSimulado(bool izquierdo)
    {
        EsIzquierdo = izquierdo;
    }

    public override int VendorID => 0x057E;
    public override int ProductID => EsIzquierdo ? 0x2006 : 0x2007;
    public override int ReleaseNumberBcd => 0x0100;
    public override string DevicePath => EsIzquierdo ? "simulado://joycon-izquierdo" : "simulado://joycon-derecho";
    public override string GetFileSystemName() => DevicePath;
    public override string GetFriendlyName() => EsIzquierdo ? "Joy-Con (L) simulado" : "Joy-Con (R) simulado";
    public override int GetMaxInputReportLength() => LongitudInforme;
    public override int GetMaxOutputReportLength() => LongitudInforme;
    public override int GetMaxFeatureReportLength() => 0;

    protected override DeviceStream OpenDeviceDirectly(OpenConfiguration configuracion)
    {
        if (!Enchufado) throw new IOException("Joy-Con simulado desenchufado.");
        // A fresh connection starts without the full report mode, like the real controller.
        ModoInforme = 0;
        ImuActivada = false;
        return new FlujoJoyConSimulado(this);
    }

    internal void RecibirSubcomando(byte id, byte argumento)
    {
        if (id == 0x40) ImuActivada = argumento != 0;
        if (id == 0x03 && argumento != ModoInforme)
        {
            ModoInforme = argumento;
            _inicioInformes = Time.realtimeSinceStartup;
            InformesEntregados = 0;
        }
    }

    /// <summary>Escribe el siguiente informe 0x30 si ya toca; si no, devuelve false.</summary>
    internal bool SiguienteInforme(byte[] destino, int desde)
    {
        if (ModoInforme != 0x30) return false;
        double ahora = Time.realtimeSinceStartup;
        if (ahora < _inicioInformes) { _inicioInformes = ahora; InformesEntregados = 0; }
        // The small margin keeps a report due exactly on a 15 ms boundary from depending on float rounding.
        long debidos = (long)System.Math.Floor((ahora - _inicioInformes + 1e-4) / 0.015);
        if (InformesEntregados >= debidos) return false;
        InformesEntregados++;

        byte[] r = new byte[LongitudInforme];
        r[0] = 0x30;
        r[1] = (byte)InformesEntregados;   // temporizador
        r[2] = 0x8E;                       // batería llena, conectado por Bluetooth
        int botones = (int)Botones;
        r[3] = (byte)botones;
        r[4] = (byte)(botones >> 8);
        r[5] = (byte)(botones >> 16);
        // Centred sticks (12-bit 0x800 on each axis).
        r[6] = 0x00; r[7] = 0x08; r[8] = 0x80;
        r[9] = 0x00; r[10] = 0x08; r[11] = 0x80;
        if (ImuActivada)
        {
            // Inverse of JoyConPC's decoding: g3 = yaw about the face, g2 = pitch (IMU sense: nose
            // down positive), g1 = roll; the right controller's IMU is mirrored (g2, g3 negated).
            Vector3 giro = GiroGradosPorSegundo;
            float signo = EsIzquierdo ? 1f : -1f;
            short g1 = Crudo(giro.z), g2 = Crudo(-giro.y * signo), g3 = Crudo(-giro.x * signo);
            for (int m = 0; m < 3; m++)
            {
                int o = 13 + m * 12;
                Escribir(r, o + 4, 4096);   // acelerómetro: 1 g en z (en reposo, boca arriba)
                Escribir(r, o + 6, g1);
                Escribir(r, o + 8, g2);
                Escribir(r, o + 10, g3);
            }
        }
        System.Array.Copy(r, 0, destino, desde, System.Math.Min(LongitudInforme, destino.Length - desde));
        return true;
    }

    static short Crudo(float gradosPorSegundo)
    {
        return (short)System.Math.Clamp(System.Math.Round(gradosPorSegundo / GradosPorUnidad), -32768.0, 32767.0);
    }

    static void Escribir(byte[] r, int o, short valor)
    {
        r[o] = (byte)valor;
        r[o + 1] = (byte)(valor >> 8);
    }
}
