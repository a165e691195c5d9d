using System;
using UnityEngine;

[Serializable]
public class Point
{
    /// <summary>
    /// default Konstruktor
    /// </summary>
    public Point()
    {
        // (-1/-1) marks an unset point.
        X = -1;
        Y = -1;
    }

    /// <summary>
    /// Konstruktor
    /// </summary>
    public Point(int x, int y)
    {
        X = x;
        Y = y;
    }

    public int X;
    public int Y;

    public override string ToString()
    {
        return String.Format("({0}/{1})", X, Y);
    }


    //similar to a hashtable,this is usefull as a dictionary key in maps

    public override int GetHashCode()
    {
        // Collides once Y leaves 0..9999, e.g. (0/10000) and (1/0) both give 10000; Equals still
        // tells them apart.
        return X * 10000 + Y;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as Point);
    }

    public bool Equals(Point obj)
    {
        // Handles null and non-Point objects, which arrive here as null via the cast in
        // Equals(object).
        return (obj != null && obj.X == this.X && obj.Y == this.Y);
    }

}
