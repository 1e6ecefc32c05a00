using UnityEngine;

/// <summary>
/// Una nota (cristal) atrapada en una telaraña: mientras la telaraña
/// (Destructible) exista, el cristal queda inmóvil y sin física. Cuando la
/// telaraña se destruye, la nota queda libre y cae por gravedad
/// (Rigidbody2D dinámico).
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class NotaSuelta : MonoBehaviour
{
    [Tooltip("Telaraña que la aprisiona: al romperse (su GO se destruye), la nota cae.")]
    public Destructible telarana;

    public bool Libre { get; private set; }
    public bool Colocada { get; private set; }

    Rigidbody2D _rb;

    void Awake()
    {
        _rb = GetComponent<Rigidbody2D>();
        // Prisionera hasta que rompan la telaraña: ni gravedad ni empujes.
        _rb.simulated = false;
    }

    void Update()
    {
        // A destroyed web compares equal to null under Unity, and that is what sets the note free.
        // A note already placed with Fijar is never set free.
        if (!Libre && !Colocada && telarana == null) Liberar();
    }

    void Liberar()
    {
        Libre = true;
        _rb.simulated = true;
        _rb.WakeUp();
    }

    /// <summary>Coloca la nota en una posición fija y sin física.</summary>
    public void Fijar(Vector3 posicion)
    {
        Colocada = true;
        // Turns physics off again even if the note was already set free.
        _rb.simulated = false;
        transform.position = posicion;
    }
}
