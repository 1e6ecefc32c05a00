/// <summary>
/// Estado de un cristal del nivel o de una constelación.
/// Ordinales fijos — no reordenar ni agregar entre medio.
/// </summary>
public enum EstadoCristal
{
    /// <summary>Cristal dormido: la luz aún no lo ha despertado (su sensor puede estar cargándose).</summary>
    Dormido = 0,

    /// <summary>Cristal despierto. Un fallo de orden o la niebla lo pueden volver a dormir.</summary>
    Activo = 1,

    /// <summary>Su nivel o su constelación se ha completado: ya no vuelve a dormir.</summary>
    Completado = 2
}
