using UnityEngine;

/// <summary>
/// Exige que Lumi esté cerca del punto para que su sensor (LightSensitive)
/// pueda cargarse, y que el guardián (la araña) no esté a menos de
/// radioGuardian del punto: si no, el sensor se reinicia mientras no esté
/// activado. Un sensor ya activado no se apaga. Añade en Awake la
/// LlamaAnclaje si el punto no la trae.
/// </summary>
[RequireComponent(typeof(LightSensitive))]
public class RequiereLumiCerca : MonoBehaviour
{
    [Tooltip("Distancia máxima de Lumi al punto para que el sensor pueda cargarse.")]
    public float radio = 1.2f;
    [Tooltip("Radio de custodia del guardián alrededor del punto.")]
    public float radioGuardian = 2f;
    [Tooltip("Opcional: guardián (la araña) — si está a menos de radioGuardian del punto, el sensor tampoco puede cargarse: hay que atraerla lejos.")]
    public Transform guardian;

    /// <summary>Estado actual: ¿Lumi está dentro del radio del punto?</summary>
    public bool LumiCerca { get; private set; }
    public bool GuardianEncima { get; private set; }

    LightSensitive _sensor;
    ComportamientoLumi _lumi;

    void Awake()
    {
        _sensor = GetComponent<LightSensitive>();
        // La llama que acompaña la carga del punto: se añade sola si falta.
        if (GetComponent<LlamaAnclaje>() == null)
            gameObject.AddComponent<LlamaAnclaje>();
    }

    void Update()
    {
        if (_lumi == null)
        {
            // The search repeats every frame until Lumi exists, and the sensor is left alone until
            // then.
            _lumi = FindFirstObjectByType<ComportamientoLumi>();
            if (_lumi == null) return;
        }

        LumiCerca = Vector2.Distance(_lumi.transform.position, transform.position) <= radio;
        // An inactive guardian does not count as being nearby.
        GuardianEncima = guardian != null && guardian.gameObject.activeInHierarchy &&
            Vector2.Distance(guardian.position, transform.position) <= radioGuardian;
        // Lejos de Lumi o con el guardián encima el sensor no carga; uno ya
        // activado se queda encendido.
        if ((!LumiCerca || GuardianEncima) && !_sensor.Activado)
            _sensor.Reiniciar();
    }
}
