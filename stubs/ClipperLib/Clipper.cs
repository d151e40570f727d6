// Replacement for the Clipper 6 polygon library (ClipperLib): the members the game calls, done by Clipper2.
using System.Collections.Generic;
using Clipper2Lib;

namespace ClipperLib
{
    public enum ClipType { ctIntersection, ctUnion, ctDifference, ctXor }
    public enum PolyType { ptSubject, ptClip }
    public enum PolyFillType { pftEvenOdd, pftNonZero, pftPositive, pftNegative }

    public struct IntPoint
    {
        public long X, Y;

        public IntPoint(long x, long y)
        {
            X = x;
            Y = y;
        }

        // Truncates toward zero, as Clipper 6 does.
        public IntPoint(double x, double y) : this((long)x, (long)y)
        {
        }
    }

    public class Clipper
    {
        private readonly Paths64 subject = new Paths64(), clip = new Paths64();

        private static Path64 ToPath(List<IntPoint> path)
        {
            var p = new Path64(path.Count);
            foreach (var pt in path)
            {
                p.Add(new Point64(pt.X, pt.Y));
            }
            return p;
        }

        public bool AddPath(List<IntPoint> path, PolyType polyType, bool closed)
        {
            // An open path is dropped with false here, while Clipper 6 throws for an open clip
            // path; fewer than three points also gives false, with no removal of duplicate points
            // first.
            if (path.Count < 3 || !closed)
            {
                return false;
            }
            (polyType == PolyType.ptSubject ? subject : clip).Add(ToPath(path));
            return true;
        }

        public bool AddPaths(List<List<IntPoint>> paths, PolyType polyType, bool closed)
        {
            bool added = false;
            foreach (var path in paths)
            {
                added |= AddPath(path, polyType, closed);
            }
            return added;
        }

        public void Clear()
        {
            subject.Clear();
            clip.Clear();
        }

        // Clipper2 takes one fill rule for both sets; the subject's is used.
        public bool Execute(ClipType clipType, List<List<IntPoint>> solution, PolyFillType subjFillType, PolyFillType clipFillType)
        {
            solution.Clear();
            var c = new Clipper64();
            c.AddSubject(subject);
            c.AddClip(clip);
            var result = new Paths64();
            if (!c.Execute((Clipper2Lib.ClipType)(clipType + 1), (FillRule)subjFillType, result))
            {
                return false;
            }
            foreach (var p in result)
            {
                solution.Add(p.ConvertAll(q => new IntPoint(q.X, q.Y)));
            }
            return true;
        }

        public static int PointInPolygon(IntPoint pt, List<IntPoint> path)
        {
            var r = Clipper2Lib.Clipper.PointInPolygon(new Point64(pt.X, pt.Y), ToPath(path));
            return r == PointInPolygonResult.IsOn ? -1 : r == PointInPolygonResult.IsInside ? 1 : 0;
        }
    }
}
