using UnityEngine;
using Xunit;

public class Humo : Escena
{
    [Fact]
    public void ArrancaElMotor()
    {
        CrearCamara();
        Segundos(0.5f);
        Assert.NotNull(Camera.main);
    }
}
