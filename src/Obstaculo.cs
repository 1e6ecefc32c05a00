using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Área que bloquea el paso de Lumi. Se registra en una lista estática
/// mientras está activa, para consultar bloqueos por punto.
/// </summary>
public class Obstaculo : MonoBehaviour
{
    public enum Forma { Circulo, Caja }

    [Tooltip("Forma del área de bloqueo: círculo (piedras) o caja (muros, ríos).")]
    public Forma forma;
    [Tooltip("Radio del bloqueo (solo forma Círculo).")]
    public float radio = 1f;
    [Tooltip("Tamaño del bloqueo (solo forma Caja), en unidades de mundo.")]
    public Vector2 tamano = new Vector2(2f, 2f);

    public static readonly List<Obstaculo> Instancias = new List<Obstaculo>();

    /// <summary>
    /// The static list only holds enabled instances; static queries ignore disabled obstacles.
    /// </summary>
    private void OnEnable()  => Instancias.Add(this);
    private void OnDisable() => Instancias.Remove(this);

    /// <summary>¿El punto cae dentro de esta área?</summary>
    public bool Bloquea(Vector2 punto)
    {
        return Bloquea(punto, 0f);
    }

    public bool Bloquea(Vector2 punto, float margen)
    {
        // Only the transform position and Z rotation count; scale is ignored, so radio and tamano
        // are in world units.
        Vector2 rel = punto - (Vector2)transform.position;
        if (forma == Forma.Circulo)
            return rel.magnitude <= radio + margen;

        // Pasar a espacio local de la caja (respeta rotación del GO: muros diagonales).
        float angulo = transform.eulerAngles.z;
        if (angulo != 0f)
        {
            float r = -angulo * Mathf.Deg2Rad;
            float c = Mathf.Cos(r), s = Mathf.Sin(r);
            // This rotates by -angle, taking the point into the box's local axes. For example, at
            // 90° the world point (0,1) maps to local (1,0).
            rel = new Vector2(rel.x * c - rel.y * s, rel.x * s + rel.y * c);
        }
        // margen grows the box on every side, for example tamano 2×2 with margen 0.5 blocks within
        // ±1.5.
        return Mathf.Abs(rel.x) <= tamano.x * 0.5f + margen &&
               Mathf.Abs(rel.y) <= tamano.y * 0.5f + margen;
    }

    /// <summary>
    /// Distancia con signo a la superficie (< 0 dentro del área, > 0 fuera).
    /// Círculo y caja rotada admitidos.
    /// </summary>
    public float DistanciaSuperficie(Vector2 punto)
    {
        Vector2 rel = punto - (Vector2)transform.position;
        if (forma == Forma.Circulo)
            return rel.magnitude - radio;

        float angulo = transform.eulerAngles.z;
        if (angulo != 0f)
        {
            float r = -angulo * Mathf.Deg2Rad;
            float c = Mathf.Cos(r), s = Mathf.Sin(r);
            rel = new Vector2(rel.x * c - rel.y * s, rel.x * s + rel.y * c);
        }
        float dx = Mathf.Abs(rel.x) - tamano.x * 0.5f;
        float dy = Mathf.Abs(rel.y) - tamano.y * 0.5f;
        // Max(dx,dy) is exact inside and along the faces. Outside near a corner it underestimates
        // the true distance, which is fine for ordering.
        return Mathf.Max(dx, dy);
    }

    /// <summary>Normal de la cara más cercana al punto, en mundo (unitaria).</summary>
    public Vector2 NormalEn(Vector2 punto)
    {
        Vector2 rel = punto - (Vector2)transform.position;
        if (forma == Forma.Circulo)
            return rel.sqrMagnitude > 1e-6f ? rel.normalized : Vector2.up;

        float angulo = transform.eulerAngles.z;
        Vector2 local = rel;
        if (angulo != 0f)
        {
            float r = -angulo * Mathf.Deg2Rad;
            float c = Mathf.Cos(r), s = Mathf.Sin(r);
            local = new Vector2(rel.x * c - rel.y * s, rel.x * s + rel.y * c);
        }
        // Cara dominante comparando el punto en coordenadas normalizadas por
        // la mitad de cada eje: gana la más cercana a su arista.
        float mx = Mathf.Max(tamano.x * 0.5f, 0.0001f);
        float my = Mathf.Max(tamano.y * 0.5f, 0.0001f);
        // Axes are scaled by their half-size so a long wall still picks the right face: on a 4×1
        // box, local (1.5,0.4) gives 0.75 versus 0.8, so the Y face wins.
        Vector2 normalLocal = Mathf.Abs(local.x) / mx >= Mathf.Abs(local.y) / my
            ? new Vector2(Mathf.Sign(local.x), 0f)
            : new Vector2(0f, Mathf.Sign(local.y));
        if (angulo != 0f)
        {
            // Volver al espacio de mundo (rotar por el ángulo, no por -ángulo).
            float r = angulo * Mathf.Deg2Rad;
            float c = Mathf.Cos(r), s = Mathf.Sin(r);
            normalLocal = new Vector2(
                normalLocal.x * c - normalLocal.y * s,
                normalLocal.x * s + normalLocal.y * c);
        }
        // At the exact center Sign returns 1, so a face normal is still produced. Vector2.up is a
        // fallback.
        return normalLocal.sqrMagnitude > 1e-6f ? normalLocal.normalized : Vector2.up;
    }

    /// <summary>El bloqueo más próximo al punto, o null si no hay ninguno.</summary>
    public static Obstaculo MasCercano(Vector2 punto)
    {
        Obstaculo mejor = null;
        float mejorDist = float.MaxValue;
        for (int i = 0; i < Instancias.Count; i++)
        {
            float d = Instancias[i].DistanciaSuperficie(punto);
            // Signed distances let a point inside several areas choose the deepest one.
            if (d < mejorDist) { mejorDist = d; mejor = Instancias[i]; }
        }
        return mejor;
    }

    /// <summary>¿Algún obstáculo activo bloquea el punto?</summary>
    public static bool PuntoBloqueado(Vector2 punto)
    {
        return PuntoBloqueado(punto, 0f);
    }

    /// <summary>Como arriba pero con margen añadido al bloqueo.</summary>
    public static bool PuntoBloqueado(Vector2 punto, float margen)
    {
        for (int i = 0; i < Instancias.Count; i++)
            if (Instancias[i].Bloquea(punto, margen)) return true;
        return false;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = new Color(0.6f, 0.6f, 0.65f, 0.8f);
        if (forma == Forma.Circulo)
        {
            Gizmos.DrawWireSphere(transform.position, radio);
        }
        else
        {
            Matrix4x4 prev = Gizmos.matrix;
            Gizmos.matrix = Matrix4x4.TRS(transform.position,
                Quaternion.Euler(0f, 0f, transform.eulerAngles.z), Vector3.one);
            Gizmos.DrawWireCube(Vector3.zero, tamano);
            Gizmos.matrix = prev;
        }
    }
}
