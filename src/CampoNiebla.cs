using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Grupo padre de una zona de niebla, aproximada con círculos hijos
/// (CirculoNiebla) que comparten esta configuración. Registra los grupos
/// activos y permite consultar si algún disco bloquea un punto.
/// </summary>
public class CampoNiebla : MonoBehaviour
{
    [Header("Configuración compartida por los círculos hijos")]
    [Range(0f, 1f)]
    public float densidadInicial = 1f;

    [Tooltip("Densidad recuperada por segundo por cada círculo cuando su viento cesa.")]
    public float velocidadRegeneracion = 0.15f;

    [Tooltip("Segundos sin viento antes de que un círculo empiece a regenerar.")]
    public float retardoRegeneracion = 1.5f;

    [Range(0f, 1f)]
    [Tooltip("Densidad a partir de la cual un círculo bloquea el paso de Lumi.")]
    public float umbralBloqueo = 0.45f;

    [Header("Visual (gray-box)")]
    public Color colorNiebla = new Color(0.75f, 0.85f, 1f, 0.6f);

    [Tooltip("Desmarcado = montones de HOJAS: ocultan y bloquean el paso, pero NUNCA apagan una flor activa (regla de Marta). La niebla y la marea sí apagan.")]
    public bool apagaFlores = true;

    [Tooltip("Marcado (defecto): los círculos regeneran su densidad cuando cesa el viento. Desmarcado: una vez DISPERSADOS no vuelven a generarse (montones de hojas que, una vez barridos, se quedan barridos).")]
    public bool regenera = true;

    public static readonly List<CampoNiebla> Instancias = new List<CampoNiebla>();

    /// <summary>
    /// The registry holds groups, but the point queries below go through CirculoNiebla.Instancias.
    /// </summary>
    void OnEnable() => Instancias.Add(this);

    void OnDisable() => Instancias.Remove(this);

    /// <summary>
    /// ¿Bloquea algún disco de niebla (hojas incluidas) el `punto`?
    /// </summary>
    public static bool PuntoBloqueado(Vector2 punto)
    {
        var lista = CirculoNiebla.Instancias;
        // Any one circle is enough; an empty list means nothing is blocked.
        for (int i = 0; i < lista.Count; i++)
            if (lista[i].Bloquea(punto)) return true;
        return false;
    }

    /// <summary>
    /// ¿Bloquea el `punto` algún disco QUE APAGA (CampoNiebla.apagaFlores)? Las hojas no cuentan.
    /// </summary>
    public static bool PuntoBloqueadoQueApaga(Vector2 punto)
    {
        var lista = CirculoNiebla.Instancias;
        for (int i = 0; i < lista.Count; i++)
        {
            if (!lista[i].Bloquea(punto)) continue;
            // Manda el apagaFlores del grupo padre; un círculo sin CampoNiebla
            // padre cuenta como niebla.
            var grupo = lista[i].GetComponentInParent<CampoNiebla>();
            // A circle without a parent group counts as fog that puts flowers out.
            if (grupo == null || grupo.apagaFlores) return true;
        }
        return false;
    }
}
