// Stand-in of the Joy-Con controllers for the tests and the example; not the game's code.
using System;
using System.IO;
using HidSharp;

/// <summary>
/// Flujo HID de un Joy-Con simulado: lee informes de salida 0x01 (subcomandos) y entrega informes
/// 0x30 cuando tocan. Sin informe pendiente, Read lanza TimeoutException al momento, como HidSharp
/// al agotar su espera; con el mando desenchufado, IOException.
/// </summary>
public sealed class FlujoJoyConSimulado : HidStream
{
    readonly JoyConSimulado _mando;
    bool _cerrado;

    internal FlujoJoyConSimulado(JoyConSimulado mando) : base(mando)
    {
        _mando = mando;
    }

    public override int ReadTimeout { get; set; } = 3000;
    public override int WriteTimeout { get; set; } = 3000;

    public override int Read(byte[] buffer, int offset, int count)
    {
        Comprobar();
        if (!_mando.SiguienteInforme(buffer, offset)) throw new TimeoutException("Sin informe pendiente.");
        return Math.Min(JoyConSimulado.LongitudInforme, count);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        Comprobar();
        // Output report 0x01: packet counter, 8 bytes of rumble, subcommand id and its argument.
        if (count >= 12 && buffer[offset] == 0x01)
            _mando.RecibirSubcomando(buffer[offset + 10], buffer[offset + 11]);
    }

    public override void GetFeature(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    public override void SetFeature(byte[] buffer, int offset, int count) => throw new NotSupportedException();

    void Comprobar()
    {
        if (_cerrado) throw new ObjectDisposedException(nameof(FlujoJoyConSimulado));
        if (!_mando.Enchufado) throw new IOException("Joy-Con simulado desenchufado.");
    }

    protected override void Dispose(bool disposing)
    {
        _cerrado = true;
        base.Dispose(disposing);
    }
}
