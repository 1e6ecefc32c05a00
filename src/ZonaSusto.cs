using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Zarza: un círculo de espinas que asusta a Lumi al tocarlo. Se registra en una lista estática
/// mientras está activa, como Obstaculo, para consultar por punto.
/// </summary>
public class ZonaSusto : MonoBehaviour
{
    [Tooltip("Radio de la zarza en unidades de mundo (la escala del objeto no cuenta).")]
    public float radio = 1f;

    public static readonly List<ZonaSusto> Instancias = new List<ZonaSusto>();

    private void OnEnable() => Instancias.Add(this);
    private void OnDisable() => Instancias.Remove(this);

    /// <summary>¿El punto cae dentro de alguna zarza activa agrandada en <paramref name="margen"/>?</summary>
    public static bool PuntoEnZarza(Vector2 punto, float margen)
    {
        for (int i = 0; i < Instancias.Count; i++)
        {
            ZonaSusto zona = Instancias[i];
            if (Vector2.Distance(punto, zona.transform.position) <= zona.radio + margen) return true;
        }
        return false;
    }
}
