using System.Collections.Generic;

/// <summary>
/// Estado guardado de la partida: una sola clase serializable que se escribe entera como JSON
/// (JsonUtility), por eso todo son campos públicos.
/// </summary>
[System.Serializable]
public class DatosGuardado
{
    /// <summary>Claves de las luciérnagas escondidas ya recogidas ("Escena/id").</summary>
    public List<string> luciernagas = new List<string>();

    /// <summary>Nombres de las escenas de los niveles completados.</summary>
    public List<string> nivelesCompletados = new List<string>();

    public Ajustes ajustes = new Ajustes();

    /// <summary>Ajustes del jugador que también viajan con la partida.</summary>
    [System.Serializable]
    public class Ajustes
    {
        /// <summary>Multiplicador de la velocidad del apuntado de la luz con la palanca.</summary>
        public float sensibilidadLuz = 1f;

        /// <summary>Multiplicador de la velocidad del cursor del viento con la palanca.</summary>
        public float sensibilidadViento = 1f;
    }
}
