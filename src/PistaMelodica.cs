using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pista melódica del punto resonante: tras una espera inicial repite
/// periódicamente la frase de su constelación, mostrando la pista de cada
/// cristal y tocando su nota en el orden de indiceOrden, hasta que el puzzle
/// se completa. Con el juego en pausa (timeScale 0) no se muestra ni suena.
/// </summary>
[RequireComponent(typeof(ConstelacionCristales))]
public class PistaMelodica : MonoBehaviour
{
    [Tooltip("Segundos entre repeticiones de la frase.")]
    public float intervalo = 7f;
    [Tooltip("Segundos entre nota y nota de la frase.")]
    public float cadencia = 0.5f;
    [Tooltip("Espera inicial antes de la primera frase (que el jugador llegue y mire).")]
    public float esperaInicial = 2.5f;

    ConstelacionCristales _puzzle;

    void Awake()
    {
        _puzzle = GetComponent<ConstelacionCristales>();
    }

    void Start() => StartCoroutine(Cantar());

    IEnumerator Cantar()
    {
        yield return new WaitForSeconds(esperaInicial);
        // La frase en orden de melodía (indiceOrden de cada cristal).
        var notas = new List<Cristal>(_puzzle.cristales);
        // The order is sorted once. Crystals added to the puzzle later are not in the phrase.
        notas.Sort((a, b) => a.indiceOrden.CompareTo(b.indiceOrden));

        while (!_puzzle.Completado)
        {
            foreach (var cristal in notas)
            {
                // Checked before every note, so the phrase stops as soon as the puzzle is done.
                if (_puzzle.Completado) yield break;
                // En pausa no se muestra ni suena.
                if (Time.timeScale > 0f && cristal != null)
                {
                    cristal.MostrarPista();
                    // Cristal sin nota (grado<0): suena su orden.
                    GestorAudio.NotaCristal(cristal.gradoNota >= 0 ? cristal.gradoNota : cristal.indiceOrden);
                }
                yield return new WaitForSeconds(cadencia);
            }
            yield return new WaitForSeconds(intervalo);
        }
    }
}
