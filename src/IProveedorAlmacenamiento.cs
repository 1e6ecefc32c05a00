/// <summary>
/// Abstracts storage of a single string: implementations return one from Leer and accept JSON text
/// in Escribir.
/// </summary>
public interface IProveedorAlmacenamiento
{
    string Leer();
    void Escribir(string json);
}
