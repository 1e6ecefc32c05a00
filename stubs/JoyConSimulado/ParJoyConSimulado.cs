// Stand-in of the Joy-Con controllers for the tests and the example; not the game's code.
using System.Collections.Generic;
using HidSharp;

/// <summary>
/// Lista de dispositivos HID con un par de Joy-Con simulados que un test enchufa y desenchufa.
/// Se asigna a <c>JoyConPC.Dispositivos</c> en lugar de <c>DeviceList.Local</c>.
/// </summary>
public sealed class ParJoyConSimulado : DeviceList
{
    readonly List<JoyConSimulado> _enchufados = new List<JoyConSimulado>();

    public JoyConSimulado Izquierdo { get; } = new JoyConSimulado(true);
    public JoyConSimulado Derecho { get; } = new JoyConSimulado(false);

    /// <summary>Enchufa los dos mandos.</summary>
    public void Enchufar()
    {
        Enchufar(Izquierdo);
        Enchufar(Derecho);
    }

    public void Enchufar(JoyConSimulado mando)
    {
        mando.Enchufado = true;
        if (!_enchufados.Contains(mando)) _enchufados.Add(mando);
    }

    /// <summary>Desenchufa los dos mandos: sus flujos abiertos fallan con IOException.</summary>
    public void Desenchufar()
    {
        Desenchufar(Izquierdo);
        Desenchufar(Derecho);
    }

    public void Desenchufar(JoyConSimulado mando)
    {
        mando.Enchufado = false;
        _enchufados.Remove(mando);
    }

    public override IEnumerable<Device> GetAllDevices() => _enchufados.ToArray();

    public override bool AreDriversBeingInstalled => false;
}
