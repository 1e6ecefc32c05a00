// Stand-in of the Joy-Con controllers for the tests and the example; not the game's code.
using System;

/// <summary>
/// Botones que un test mantiene pulsados en un mando simulado, con los bits reales del informe 0x30:
/// byte 3 (derecho), byte 4 (compartido) y byte 5 (izquierdo), los mismos valores que JoyConPC.Boton.
/// </summary>
[Flags]
public enum BotonSimulado
{
    Ninguno = 0,
    Y = 0x01, X = 0x02, B = 0x04, A = 0x08, R = 0x40, ZR = 0x80,
    Menos = 0x01 << 8, Mas = 0x02 << 8, Home = 0x10 << 8, Captura = 0x20 << 8,
    Abajo = 0x01 << 16, Arriba = 0x02 << 16, Derecha = 0x04 << 16, Izquierda = 0x08 << 16,
    L = 0x40 << 16, ZL = 0x80 << 16,
}
