using System;
using System.Collections.Generic;
using System.Linq;
using Flipper.GameObjects.Platform;
using Flipper.HelperTypes;
using Microsoft.Xna.Framework;
using UnleashedEngine2D.GameScene.Scene2D.Physical2DNodes;
using UnleashedEngine2D.Physics.PhsicsWrapper;


namespace Flipper.GameObjects
{
    /// <summary>
    /// Trigger polygon made from a run of adjacent Wall tiles. Its Angle is 0 and its
    /// MovementDirection is +X.
    /// </summary>
    public class PhysicalWall : UePxTriggerNode, IWalkablePlatform
    {
        List<Wall> mWalls;

        public PhysicalWall(List<Vector2> vertexList, List<Wall> walls)
            : base(vertexList)
        {
            mWalls = walls;
        }


        #region IGameObject implementation

        public override int UpdateOrder
        {
            get { return 0; }
        }

        public override event EventHandler<EventArgs> EnabledChanged;
        public override event EventHandler<EventArgs> UpdateOrderChanged;

        #endregion

        #region IWalkablePlatform implementation

        public float Angle
        {
            get { return 0; }
        }

        UePxActor IWalkablePlatform.Actor
        {
            get { return this.Actor; }
        }


        public Vector2 MovementDirection
        {
            get { return Vector2.UnitX; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Changes the Wall objects passed in: their vertices become absolute and rounded, and the
        /// list is emptied as walls are grouped. Each group of adjacent walls found by a scan
        /// becomes one PhysicalWall.
        /// </summary>
        public static List<PhysicalWall> GeneratePhysicalWalls(List<Wall> walls)
        {
            //Realizo el redondeo de los vertices el cual es necesario para que la generacion de paredes fisicas tenga exito
            foreach (var wall in walls)
            {
                for (int i = 0; i < wall.VertexList.Count; i++)
                {
                    // Vertices are stored relative to Position; they are made absolute here. This
                    // must run only once per Wall, or the offset would be added twice.
                    wall.VertexList[i] += wall.Position;
                    wall.VertexList[i] = new Vector2((float) Math.Round(wall.VertexList[i].X),
                                                     (float) Math.Round(wall.VertexList[i].Y));
                }
            }
          

            List<PhysicalWall> resultWalls = new List<PhysicalWall>();
            // The matrix is built a single time; grouped walls leave the list but stay in the
            // matrix, and later scans skip them.
            var matrix = GetWallMatrix(walls);
            List<Vector2> currentVertexList = null;
            List<Wall> visitedWalls = null;
            Wall previousWall = null;

            // Mientras todavía no terminamos de recorrer la lista de paredes
            while (walls.Count > 0)
            {
                // Hay que recorrer horizontalmente de izquierda a derecha
                // Y verticalmente de abajo hacia arriba
                // Como esto se hace trabajando con una tabla
                // Es necesario recorrer en sentido inverso el eje y

                //Recorro la matriz de paredes de forma tal que vaya de izquierda a derecha,
                //recorriendo todas las filas de abajo para arriba
                for (int j = matrix.GetLength(1) - 1; j >= 0; j--)
                {
                    // previousWall changes along the scan, so a wall counts only if it overlaps
                    // the wall taken just before it, not any wall already in the group.
                    for (int i = 0; i < matrix.GetLength(0); i++)
                    {
                        if (matrix[i, j] != null && walls.Contains(matrix[i, j]))
                        {

                            // Si la coleccion de vertices actual es null
                            // creamos una nueva
                            if (currentVertexList == null)
                            {

                                // Creamos entonces una coleccion de paredes adyacentes
                                currentVertexList = new List<Vector2>();
                                visitedWalls = new List<Wall>();

                                // Se agregan los dos vertices superiores de la pared actual
                                // El 0 y el 1
                                currentVertexList.Add(matrix[i, j].VertexList[0]);
                                currentVertexList.Add(matrix[i, j].VertexList[1]);


                                //Agregar la pared actual
                                visitedWalls.Add(matrix[i, j]);
                                previousWall = matrix[i, j];
                            }
                        
                                else if (Intersects(previousWall, matrix[i, j]))
                                
                                {
                                    // Para que el poligono resulte convexo deben respetarse las siguientes condiciones:

                                    // Si la pared anterior y la actual están a mismo nivel (misma altura)
                                    if (matrix[i, j].VertexList[0].Y == previousWall.VertexList[0].Y &&
                                        matrix[i, j].VertexList[1].Y == previousWall.VertexList[1].Y)
                                    {
                                        //Añadir el vertice 0 y 1 de la pared actual en ese orden
                                        //si es que no estan presentes
                                        if (!currentVertexList.Contains(matrix[i, j].VertexList[0]))
                                            currentVertexList.Add(matrix[i, j].VertexList[0]);

                                        if (!currentVertexList.Contains(matrix[i, j].VertexList[1]))
                                            currentVertexList.Add(matrix[i, j].VertexList[1]);
                                    }
                                    else
                                    {
                                        //Agregar el vertice 3 y 0 de la pared actual en ese orden
                                        //si es que no estan presentes

                                        if (!currentVertexList.Contains(matrix[i, j].VertexList[3]))
                                            currentVertexList.Add(matrix[i, j].VertexList[3]);

                                        if (!currentVertexList.Contains(matrix[i, j].VertexList[0]))
                                            currentVertexList.Add(matrix[i, j].VertexList[0]);
                                    }

                                    //Agregar la pared actual
                                    visitedWalls.Add(matrix[i, j]);
                                    previousWall = matrix[i, j];
                             
                               }
                           

                        }
                    }
                }
                // Hemos terminado de procesar una lista de paredes adyacentes
                // Debemos remover todas estas paredes de la lista de paredes
                // y armar otra nueva
                if (currentVertexList != null)
                {
                    


                    // Ordenamos de izquierda a derecha y de abajo hacia arriba
                    currentVertexList.Sort((Vector2 v1, Vector2 v2) =>
                                               {
                                                   // Vertices are sorted by X and then by Y, giving the
                                                   // polygon order for the trigger node; for an
                                                   // axis-aligned box the order is bottom-left,
                                                   // top-left, bottom-right, top-right.
                                                   return v1.X.CompareTo(v2.X) == 0 ? v1.Y.CompareTo(v2.Y) : v1.X.CompareTo(v2.X);
                                               });

                 
                    resultWalls.Add(new PhysicalWall(currentVertexList, visitedWalls));
                }

                // Removemos las paredes que ya agregamos a un poligono convexo
                foreach (var wall in visitedWalls)
                {
                    walls.Remove(wall);
                }

                // After this reset currentVertexList is null, so the next scan starts a new
                // group from a new seed wall.
                visitedWalls = new List<Wall>();
                currentVertexList = null;
            }

            return resultWalls;


        }
        
        /// <summary>
        /// Column and row are indexed by the distinct int-truncated X and Y values of vertex 0. Two
        /// walls that share a cell overwrite each other, and the later one in the Y-sorted list
        /// stays.
        /// </summary>
        private static Wall[,] GetWallMatrix(List<Wall> walls)
        {
            Dictionary<int, int> xDic = new Dictionary<int, int>();
            Dictionary<int, int> yDic = new Dictionary<int, int>();

            // Se arma un diccionario para el eje x
            // La posicion viene dada por el vertice 0 de la pared
            walls.Sort((w1, w2) => w1.VertexList[0].X.CompareTo(w2.VertexList[0].X));

            // Numerar en que columna va la pared
            int columnCount = 0;
            foreach (var wall in walls)
            {
                if (!xDic.ContainsKey((int) wall.VertexList[0].X))
                {
                    xDic.Add((int) wall.VertexList[0].X, columnCount);
                    columnCount++;
                }
            }

            // Se arma un diccionario para el eje y
            // La posicion viene dada por el vertice 0 de la pared
            walls.Sort((w1, w2) => w1.VertexList[0].Y.CompareTo(w2.VertexList[0].Y));

            // Numerar en que fila va la pared
            int rowCount = 0;
            foreach (var wall in walls)
            {
                if (!yDic.ContainsKey((int) wall.VertexList[0].Y))
                {
                    yDic.Add((int) wall.VertexList[0].Y, rowCount);
                    rowCount++;
                }
            }

            // Declaramos la matriz
            Wall[,] matrix = new Wall[xDic.Count, yDic.Count];

            foreach (var wall in walls)
            {
                matrix[xDic[(int) wall.VertexList[0].X],
                       yDic[(int) wall.VertexList[0].Y]] = wall;
            }

            return matrix;
        }

        //Funcion que verifica si una pared cumple con ser adyacente a otra,
        //verificando si a travéz del Separate Axis Theorem el resultado arroja una superposicion entre las mismas.
        //De esta forma se puede identificar si pueden pertenecer a la misma formacion de paredes (un mismo poligono).
        private static bool Intersects(Wall a, Wall b)
        {

            Polygon polygonWallA = new Polygon();
            Polygon polygonWallB = new Polygon();

            // Generar poligono 1
            polygonWallA.Points.AddRange(a.VertexList);
            // Generar poligono 2
            polygonWallB.Points.AddRange(b.VertexList);

            // Calcular los lados
            polygonWallA.BuildEdges();
            polygonWallB.BuildEdges();

            // Take the first polygon's vertex count
            int edgeCountA = a.VertexList.Count;

            // Take the second polygon's vertex count
            int edgeCountB = b.VertexList.Count;

            Vector2 edge;

            // Para cada lado de los dos poligonos (A y B)
            for (int edgeIndex = 0; edgeIndex < edgeCountA + edgeCountB; edgeIndex++)
            {
                // Tomar el lado de cada poligono en el orden indicado por el indice
                if (edgeIndex < edgeCountA)
                {
                    edge = polygonWallA.Edges[edgeIndex];
                }
                else
                {
                    edge = polygonWallB.Edges[edgeIndex - edgeCountA];
                }

                // Computar normal a este lado (el perpendicular)
                Vector2 axis = new Vector2(-edge.Y, edge.X);
                // A zero-length edge normalizes to NaN, and the comparison with that NaN is false,
                // so such an axis never separates the two polygons.
                axis.Normalize();

                // Proyectar ambos poligonos que se estan evaluando en el axis
                float minA = 0; float maxA = 0;
                float minB = 0; float maxB = 0;
                ProjectPolygon(axis, polygonWallA, ref minA, ref maxA);
                ProjectPolygon(axis, polygonWallB, ref minB, ref maxB);

                // Verificar si se intersectan
                if (IntervalDistance(minA, maxA, minB, maxB) > 0)
                    return false;
            }

            return true;
        }

        // Proyecta el poligono total al eje que se esta analizando
        static void ProjectPolygon(Vector2 axis, Polygon polygon, ref float min, ref float max)
        {
            // To project a point on an axis use the dot product
            float dotProduct = Vector2.Dot(axis, polygon.Points[0]);
            min = dotProduct;
            max = dotProduct;

            // Index 0 is projected again, which changes nothing. The else means a point that
            // lowers min is not checked against max, which still works because min and max both
            // start at the first point.
            for (int i = 0; i < polygon.Points.Count; i++)
            {
                dotProduct = Vector2.Dot(polygon.Points[i], axis);
                if (dotProduct < min)
                {
                    min = dotProduct;
                }
                else
                {
                    if (dotProduct > max)
                    {
                        max = dotProduct;
                    }
                }
            }
        }


        // Calcula la distancia entre el segmento A y el segmento B
        // Devuelve un numero negativo si hay superposicion entre los mismos
        static float IntervalDistance(float minA, float maxA, float minB, float maxB)
        {
            // Example: A=[0,10] and B=[10,20] give 0, which is touching and so not separated;
            // A=[0,10] and B=[12,20] give 2, which separates them.
            if (minA < minB)
            {
                return minB - maxA;
            }

            return minA - maxB;
        }

        #endregion




    }
}
