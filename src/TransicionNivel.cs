using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Paso al siguiente nivel (la siguiente escena del build) tras una espera, para que se vea la
/// celebración de la flor. Sin siguiente escena, el juego se queda en la actual.
/// </summary>
public class TransicionNivel : MonoBehaviour
{
    [Tooltip("Segundos entre la llegada a la flor y la carga del siguiente nivel.")]
    public float espera = 4f;

    private bool _cargando;

    public void CargarSiguienteNivel()
    {
        // Only the first call counts; a second one would stack another load.
        if (_cargando) return;
        _cargando = true;
        StartCoroutine(Cargar());
    }

    private IEnumerator Cargar()
    {
        yield return new WaitForSeconds(espera);
        int siguiente = SceneManager.GetActiveScene().buildIndex + 1;
        if (siguiente >= SceneManager.sceneCountInBuildSettings)
        {
            Debug.Log("[Lumi] No hay más niveles en el build: se queda en esta escena.");
            yield break;
        }
        SceneManager.LoadScene(siguiente);
    }
}
