/*
 * Designer-made asset, created from the Lumi/Level Definition menu, that holds one level's tunable
 * settings: name, crystal ordering and hint flags, Lumi's top speed, wind values and lantern
 * configuration. It contains only data and no logic.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Lumi/Level Definition", fileName = "Nivel")]
public class LevelDefinition : ScriptableObject
{
    [Header("Identidad")]
    public string nombreNivel = "Nivel sin nombre";
    [Header("Cristales")]
    [Tooltip("Si está marcado, los cristales deben activarse en orden estricto de indiceOrden (Nivel 7).")]
    public bool requiereOrden;
    [Tooltip("Al empezar, los cristales pulsan una vez en secuencia como pista no textual (Nivel 7).")]
    public bool mostrarPistaInicial;
    [Tooltip("Segundos entre los pulsos de la pista inicial.")]
    public float intervaloPista = 0.55f;
    [Header("Lumi")]
    [Tooltip("Velocidad máxima de Lumi. Más lenta en niveles tempranos para enseñar paciencia.")]
    public float velocidadLumi = 3.5f;
    [Header("Viento")]
    public float fuerzaPuff = 0.45f;
    public float drenajeSustain = 0.8f;
    public float radioAccionViento = 1.2f;
    [Header("Linterna")]
    [Tooltip("Configuración del círculo de luz para este nivel. Vacío = valores por defecto.")]
    public ConfiguracionHaz configuracionLinterna;
}
