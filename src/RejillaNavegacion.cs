using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rejilla cartesiana para navegación (pathfinding A* sobre celdas): sobre una cuadrícula se
/// planea la ruta de Lumi rodeando los obstáculos hacia la luz.
/// Contiene celdas bloqueadas + A* 8-direcciones + línea de visión + reconstrucción de la ruta.
/// </summary>
public class RejillaNavegacion
{
    private float _cell;
    private int _cols, _rows;
    private Vector2 _origen;          // centro de la celda (0,0)
    private bool[] _bloq;             // celda bloqueada (celda (x,y) = _bloq[y*_cols + x])

    /// <summary>Construye la geometría de la rejilla sobre el rectángulo centrado en <c>centro</c>
    /// con semiancho <c>halfW</c> y semialtura <c>halfH</c>; las celdas bloqueadas las da el
    /// predicado <c>bloqueada</c> evaluado en el centro de la celda.</summary>
    public void Construir(Vector2 centro, float halfW, float halfH, float cell, System.Func<Vector2, bool> bloqueada)
    {
        // A minimum cell size stops a zero or negative size from producing a huge or infinite
        // grid.
        _cell = Mathf.Max(0.05f, cell);
        _cols = Mathf.Max(1, Mathf.FloorToInt(2f * halfW / _cell));
        _rows = Mathf.Max(1, Mathf.FloorToInt(2f * halfH / _cell));
        // Centres cells from the lower-left corner; halfW 3 with cell 0.3 gives 20 columns, the
        // first centred 2.85 left of centro.
        _origen = centro - new Vector2(halfW, halfH) + Vector2.one * (_cell * 0.5f);
        int total = _cols * _rows;
        // The search arrays are reallocated only when the cell count changes, so rebuilding every
        // recalculation creates no garbage on a stable screen.
        if (_bloq == null || _bloq.Length != total) { _bloq = new bool[total]; _g = new float[total]; _f = new float[total]; _padre = new int[total]; _cerrado = new bool[total]; _enAbierto = new bool[total]; }
        for (int y = 0; y < _rows; y++)
            for (int x = 0; x < _cols; x++)
                _bloq[y * _cols + x] = bloqueada(Centro(x, y));
    }

    private Vector2 Centro(int x, int y) => _origen + new Vector2(x * _cell, y * _cell);
    private bool Dentro(int x, int y) => x >= 0 && x < _cols && y >= 0 && y < _rows;
    private bool BloqueadaCelda(int x, int y) => !Dentro(x, y) || _bloq[y * _cols + x];
    private void Celda(Vector2 p, out int x, out int y)
    {
        // Points off the grid are clamped to the edge cell, so the start and the focus always map
        // to some cell.
        x = Mathf.Clamp(Mathf.RoundToInt((p.x - _origen.x) / _cell), 0, _cols - 1);
        y = Mathf.Clamp(Mathf.RoundToInt((p.y - _origen.y) / _cell), 0, _rows - 1);
    }

    /// <summary>True si el segmento entre dos puntos del MUNDO no corta ninguna celda
    /// bloqueada (muestreo denso — línea de visión en rejilla).</summary>
    public bool LineaLibre(Vector2 a, Vector2 b)
    {
        if (_bloq == null) return true;
        float len = Vector2.Distance(a, b);
        // Samples every half cell: a 3-unit segment with cell 0.3 gives 20 samples. A line can
        // still slip past the corner of a blocked cell between samples.
        int pasos = Mathf.Max(1, Mathf.CeilToInt(len / (_cell * 0.5f)));
        for (int i = 1; i <= pasos; i++)
        {
            Vector2 p = Vector2.Lerp(a, b, i / (float)pasos);
            Celda(p, out int x, out int y);
            if (_bloq[y * _cols + x]) return false;
        }
        return true;
    }

    // --- A* 8-direcciones (cartesiano) ---------------------------------------------------
    // Explora desde el inicio hacia el destino con g + heurística. El abierto es una lista
    // pequeña (la rejilla cubre solo la pantalla) — búsqueda lineal por el mínimo f,
    // suficiente sin colas de prioridad.
    private float[] _g, _f;           // coste real acumulado y f = g+h por celda
    private int[] _padre;             // celda de la que se llega (para reconstruir la ruta)
    private bool[] _cerrado, _enAbierto;
    private readonly List<int> _abierto = new List<int>();
    private static readonly int[] DX = { 1, -1, 0, 0, 1, 1, -1, -1 };
    private static readonly int[] DY = { 0, 0, 1, -1, 1, -1, 1, -1 };
    private const float Raiz2 = 1.41421356f;

    /// <summary>Ruta del inicio al destino como lista de puntos del MUNDO (centros de celdas
    /// pisadas, el punto exacto del destino al final). Si el destino cae en celda bloqueada
    /// se APROXIMA reubicándolo a la celda libre más cercana, y la ruta termina en el centro
    /// de esa celda. Null si no hay camino.</summary>
    public List<Vector2> Ruta(Vector2 inicio, Vector2 destino)
    {
        if (_bloq == null) return null;
        // Celda del destino: si cae en bloqueado, reubicar a la libre más cercana (no-walkable)
        int inicioX, inicioY, gx, gy;
        Celda(inicio, out inicioX, out inicioY);
        Celda(destino, out gx, out gy);
        // A start in a blocked cell (Lumi drifted into a margin) expands no neighbour: it moves to
        // the nearest free cell too, so she can find her way out.
        if (BloqueadaCelda(inicioX, inicioY)) LibreMasCercana(inicioX, inicioY, out inicioX, out inicioY);
        bool metaReubicada = false;
        if (BloqueadaCelda(gx, gy))
        {
            if (!LibreMasCercana(gx, gy, out gx, out gy)) return null;
            metaReubicada = true;
        }

        int total = _cols * _rows;
        // Full reset of every cell on each search; the cost grows with screen area over cell size
        // squared.
        for (int i = 0; i < total; i++) { _g[i] = float.MaxValue; _f[i] = float.MaxValue; _padre[i] = -1; _cerrado[i] = false; _enAbierto[i] = false; }
        _abierto.Clear();
        int inicioI = inicioY * _cols + inicioX, metaI = gy * _cols + gx;
        _g[inicioI] = 0f; _f[inicioI] = Heuristica(inicioX, inicioY, gx, gy);
        _enAbierto[inicioI] = true; _abierto.Add(inicioI);

        while (_abierto.Count > 0)
        {
            // extraer el de menor f
            int mi = 0;
            // A linear scan for the lowest f; removal swaps with the last element, so the list
            // order is not kept.
            for (int i = 1; i < _abierto.Count; i++) if (_f[_abierto[i]] < _f[_abierto[mi]]) mi = i;
            int actual = _abierto[mi];
            _abierto[mi] = _abierto[_abierto.Count - 1]; _abierto.RemoveAt(_abierto.Count - 1);
            _enAbierto[actual] = false;

            // Checking for the goal when it is taken from the open list, not when it is pushed,
            // keeps the path optimal.
            if (actual == metaI) return Reconstruir(metaI, destino, metaReubicada);
            _cerrado[actual] = true;
            int ax = actual % _cols, ay = actual / _cols;

            for (int d = 0; d < 8; d++)
            {
                int nx = ax + DX[d], ny = ay + DY[d];
                if (!Dentro(nx, ny) || _bloq[ny * _cols + nx]) continue;
                // no corta esquina diagonal a través de celdas bloqueadas
                if (d >= 4 && (_bloq[ay * _cols + nx] || _bloq[ny * _cols + ax])) continue;
                int ni = ny * _cols + nx;
                if (_cerrado[ni]) continue;
                float coste = _g[actual] + (d >= 4 ? Raiz2 : 1f);
                if (coste < _g[ni])
                {
                    _g[ni] = coste; _f[ni] = coste + Heuristica(nx, ny, gx, gy);
                    _padre[ni] = actual;
                    if (!_enAbierto[ni]) { _enAbierto[ni] = true; _abierto.Add(ni); }
                }
            }
        }
        return null;
    }

    private float Heuristica(int x, int y, int gx, int gy)
    {
        // octile (admisible y certera en movimiento 8-direcciones, coste 1/diagonal √2)
        float dx = Mathf.Abs(x - gx), dy = Mathf.Abs(y - gy);
        // Octile distance: dx 3 and dy 1 give 4 + (1.414 - 2) * 1, about 3.41, the exact
        // free-space cost.
        return (dx + dy) + (Raiz2 - 2f) * Mathf.Min(dx, dy);
    }

    // Celda caminable (libre) más cercana a (gx,gy) por anillos de Chebyshev crecientes,
    // recorriendo solo el perímetro de cada anillo y parando en la primera libre.
    // Devuelve true y deja (outX,outY) en esa celda; si la rejilla entera está bloqueada,
    // devuelve false y deja (gx,gy), así `Ruta()` cae a null.
    private bool LibreMasCercana(int gx, int gy, out int outX, out int outY)
    {
        int rMax = Mathf.Max(_cols, _rows);
        // The ring limit covers the whole grid from any cell; scanning row by row means the first
        // free cell found on a ring breaks ties towards the lower row.
        for (int r = 1; r < rMax; r++)
        {
            for (int dy = -r; dy <= r; dy++)
            {
                for (int dx = -r; dx <= r; dx++)
                {
                    // Sólo el perímetro del anillo actual.
                    if (Mathf.Abs(dx) != r && Mathf.Abs(dy) != r) continue;
                    int nx = gx + dx, ny = gy + dy;
                    if (!Dentro(nx, ny) || _bloq[ny * _cols + nx]) continue;
                    outX = nx;
                    outY = ny;
                    return true;
                }
            }
        }
        outX = gx;
        outY = gy;
        return false;
    }

    // Ruta reconstruida hacia atrás desde la meta por `_padre`: los puntos son los centros de
    // las celdas atravesadas, empezando en la celda del inicio. El último punto es el destino
    // exacto SALVO si la meta original estaba en celda bloqueada y se reubicó a la libre más
    // cercana, en cuyo caso queda el centro de esa celda libre.
    private List<Vector2> Reconstruir(int meta, Vector2 destinoReal, bool metaReubicada)
    {
        var ruta = new List<Vector2>();
        int actual = meta;
        while (actual != -1)
        {
            int cx = actual % _cols, cy = actual / _cols;
            ruta.Add(Centro(cx, cy));
            actual = _padre[actual];
        }
        ruta.Reverse();
        // The start cell's centre stays first in the route; ObjetivoSeek may skip it through the
        // line-of-sight check.
        if (!metaReubicada && ruta.Count > 0) ruta[ruta.Count - 1] = destinoReal;
        return ruta;
    }
}
