// Stand-in helper for Unity's 2D physics geometry (plain 2D physics; see README): a collider's shape in world space.
using System;

namespace UnityEngine
{
    // A collider's shape in world space: a circle, a solid polygon (boxes too) or an open chain of segments (edges).
    internal sealed class PhysicsShape2D
    {
        internal const int Circle = 0, Polygon = 1, Chain = 2;
        const float Eps = 1e-6f;

        internal int kind;
        internal Vector2 center;
        internal float radius;
        internal Vector2[] verts;
        internal bool ccw;
        internal Vector2 min, max;

        internal static PhysicsShape2D MakeCircle(Vector2 c, float r)
        {
            return new PhysicsShape2D { kind = Circle, center = c, radius = r, min = new Vector2(c.x - r, c.y - r), max = new Vector2(c.x + r, c.y + r) };
        }

        internal static PhysicsShape2D MakePolygon(Vector2[] v, bool solid)
        {
            var s = new PhysicsShape2D { kind = solid ? Polygon : Chain, verts = v };
            s.min = s.max = v.Length > 0 ? v[0] : Vector2.zero;
            foreach (Vector2 p in v)
            {
                s.min = Vector2.Min(s.min, p);
                s.max = Vector2.Max(s.max, p);
            }
            s.ccw = SignedArea(v) >= 0f;
            if (solid && s.verts.Length < 3) s.kind = Chain;
            return s;
        }

        internal int SegmentCount => kind == Polygon ? verts.Length : (kind == Chain ? Math.Max(0, verts.Length - 1) : 0);

        internal void Segment(int i, out Vector2 a, out Vector2 b)
        {
            a = verts[i];
            b = verts[(i + 1) % verts.Length];
        }

        // Outward unit normal of polygon edge i.
        internal Vector2 OutwardNormal(int i)
        {
            Segment(i, out Vector2 a, out Vector2 b);
            Vector2 e = b - a;
            Vector2 n = new Vector2(e.y, -e.x);
            if (!ccw) n = -n;
            return Normal(n);
        }

        internal bool AabbOverlaps(PhysicsShape2D o, float margin = 0f)
        {
            return min.x - margin <= o.max.x && o.min.x - margin <= max.x && min.y - margin <= o.max.y && o.min.y - margin <= max.y;
        }

        internal bool Contains(Vector2 p)
        {
            if (kind == Circle) return (p - center).sqrMagnitude <= radius * radius;
            if (kind != Polygon) return false;
            bool inside = false;
            for (int i = 0, j = verts.Length - 1; i < verts.Length; j = i++)
            {
                Vector2 a = verts[i], b = verts[j];
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
                    inside = !inside;
            }
            return inside;
        }

        // Closest point on the outline (circle rim or segments); returns its distance; edge = index of the segment (-1 for a circle).
        internal float ClosestOnBoundary(Vector2 p, out Vector2 q, out int edge)
        {
            edge = -1;
            if (kind == Circle)
            {
                Vector2 d = p - center;
                float m = d.magnitude;
                q = center + (m > Eps ? d / m : Vector2.up) * radius;
                return Mathf.Abs(m - radius);
            }
            float best = float.PositiveInfinity;
            q = p;
            for (int i = 0; i < SegmentCount; i++)
            {
                Segment(i, out Vector2 a, out Vector2 b);
                Vector2 c = ClosestOnSegment(p, a, b);
                float dist = (p - c).magnitude;
                if (dist < best) { best = dist; q = c; edge = i; }
            }
            return best;
        }

        // Overlap test; point = a contact point, normal = unit normal pointing from b towards a.
        internal static bool Overlap(PhysicsShape2D a, PhysicsShape2D b, out Vector2 point, out Vector2 normal)
        {
            point = Vector2.zero;
            normal = Vector2.up;
            // Unity's 2D physics counts shapes as touching within a small contact offset
            // (Physics2D.defaultContactOffset). This test, and the exact tests after it, use no
            // margin, so two shapes overlap here only once their outlines meet or cross.
            if (!a.AabbOverlaps(b)) return false;
            if (a.kind == Circle && b.kind == Circle)
            {
                Vector2 d = a.center - b.center;
                float dist = d.magnitude;
                if (dist > a.radius + b.radius) return false;
                normal = dist > Eps ? d / dist : Vector2.up;
                point = ((b.center + normal * b.radius) + (a.center - normal * a.radius)) * 0.5f;
                return true;
            }
            if (a.kind == Circle) return CircleVsShape(a, b, out point, out normal);
            if (b.kind == Circle)
            {
                bool hit = CircleVsShape(b, a, out point, out normal);
                normal = -normal;
                return hit;
            }
            return SegmentsVsSegments(a, b, out point, out normal);
        }

        // Circle c against a polygon/chain s; normal from s towards c.
        static bool CircleVsShape(PhysicsShape2D c, PhysicsShape2D s, out Vector2 point, out Vector2 normal)
        {
            float dist = s.ClosestOnBoundary(c.center, out Vector2 q, out int edge);
            bool inside = s.Contains(c.center);
            point = q;
            normal = Vector2.up;
            if (!inside && dist > c.radius) return false;
            Vector2 n = inside ? q - c.center : c.center - q;
            if (n.sqrMagnitude > Eps * Eps) normal = n.normalized;
            else if (s.kind == Polygon && edge >= 0) normal = s.OutwardNormal(edge);
            return true;
        }

        // Polygon/chain against polygon/chain (chains never collide with chains, as in Box2D); normal from b towards a.
        static bool SegmentsVsSegments(PhysicsShape2D a, PhysicsShape2D b, out Vector2 point, out Vector2 normal)
        {
            point = Vector2.zero;
            normal = Vector2.up;
            if (a.kind != Polygon && b.kind != Polygon) return false;
            Vector2 sum = Vector2.zero;
            int count = 0;
            for (int i = 0; i < a.SegmentCount; i++)
            {
                a.Segment(i, out Vector2 a1, out Vector2 a2);
                for (int j = 0; j < b.SegmentCount; j++)
                {
                    b.Segment(j, out Vector2 b1, out Vector2 b2);
                    if (SegmentsIntersect(a1, a2, b1, b2, out Vector2 p)) { sum += p; count++; }
                }
            }
            if (b.kind == Polygon) foreach (Vector2 v in a.verts) if (b.Contains(v)) { sum += v; count++; }
            if (a.kind == Polygon) foreach (Vector2 v in b.verts) if (a.Contains(v)) { sum += v; count++; }
            if (count == 0) return false;
            // Box2D, which Unity's 2D physics uses, builds a contact manifold of up to two clipped
            // points for two polygons. Here every segment crossing and every contained vertex is
            // averaged into one point, and no penetration depth is computed.
            point = sum / count;
            if (b.kind == Polygon)
            {
                b.ClosestOnBoundary(point, out _, out int edge);
                if (edge >= 0) normal = b.OutwardNormal(edge);
            }
            else
            {
                a.ClosestOnBoundary(point, out _, out int edge);
                if (edge >= 0) normal = -a.OutwardNormal(edge);
            }
            return true;
        }

        // Sweeps a circle of the given radius (0: a ray) from origin along the unit direction dir, up to maxDist.
        // A sweep that starts overlapping hits at distance 0 with normal -dir.
        internal bool Cast(Vector2 origin, Vector2 dir, float maxDist, float r,
            out float dist, out Vector2 point, out Vector2 normal)
        {
            dist = 0f;
            point = origin;
            normal = -dir;
            bool inside = kind == Circle ? (origin - center).magnitude < radius + r
                : (kind == Polygon && Contains(origin)) || (r > 0f && ClosestOnBoundary(origin, out _, out _) < r);
            if (inside)
            {
                if (r > 0f && !Contains(origin)) ClosestOnBoundary(origin, out point, out _);
                return true;
            }
            if (dir.sqrMagnitude < Eps) return false;
            float best = float.PositiveInfinity;
            if (kind == Circle)
            {
                float t = RayCircle(origin, dir, center, radius + r);
                if (t > maxDist || float.IsInfinity(t)) return false;
                Vector2 centroid = origin + dir * t;
                normal = Normal(centroid - center);
                point = center + normal * radius;
                dist = t;
                return true;
            }
            for (int i = 0; i < SegmentCount; i++)
            {
                Segment(i, out Vector2 a, out Vector2 b);
                Vector2 n = kind == Polygon ? OutwardNormal(i) : Normal(new Vector2(b.y - a.y, a.x - b.x));
                for (int side = 0; side < (kind == Polygon ? 1 : 2); side++, n = -n)
                {
                    if (Vector2.Dot(dir, n) >= 0f) continue;
                    float t = RaySegment(origin, dir, a + n * r, b + n * r);
                    if (t < best) { best = t; normal = n; point = origin + dir * t - n * r; }
                }
            }
            if (r > 0f)
            {
                foreach (Vector2 v in verts)
                {
                    float t = RayCircle(origin, dir, v, r);
                    if (t < best) { best = t; normal = Normal(origin + dir * t - v); point = v; }
                }
            }
            if (best > maxDist || float.IsInfinity(best)) return false;
            dist = best;
            return true;
        }

        // Area and centroid (world) of a solid shape; chains have no area.
        internal float Area(out Vector2 centroid)
        {
            centroid = center;
            if (kind == Circle) return Mathf.PI * radius * radius;
            if (kind != Polygon) return 0f;
            float a2 = 0f;
            Vector2 c = Vector2.zero;
            for (int i = 0; i < verts.Length; i++)
            {
                Vector2 p = verts[i], q = verts[(i + 1) % verts.Length];
                float cr = Cross(p, q);
                a2 += cr;
                c += (p + q) * cr;
            }
            if (Mathf.Abs(a2) < Eps) { centroid = (min + max) * 0.5f; return 0f; }
            centroid = c / (3f * a2);
            return Mathf.Abs(a2) * 0.5f;
        }

        // Second moment of area about the point p (multiply by density for the inertia).
        internal float AreaInertia(Vector2 p)
        {
            if (kind == Circle)
            {
                float area = Mathf.PI * radius * radius;
                return area * (radius * radius * 0.5f + (center - p).sqrMagnitude);
            }
            if (kind != Polygon) return 0f;
            float sum = 0f;
            for (int i = 0; i < verts.Length; i++)
            {
                Vector2 a = verts[i] - p, b = verts[(i + 1) % verts.Length] - p;
                sum += Cross(a, b) * (Vector2.Dot(a, a) + Vector2.Dot(a, b) + Vector2.Dot(b, b));
            }
            return Mathf.Abs(sum) / 12f;
        }

        internal static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        internal static Vector2 Normal(Vector2 v)
        {
            float m = v.magnitude;
            return m > Eps ? v / m : Vector2.up;
        }

        internal static Vector2 ClosestOnSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 e = b - a;
            float len2 = e.sqrMagnitude;
            if (len2 < Eps * Eps) return a;
            float t = Mathf.Clamp01(Vector2.Dot(p - a, e) / len2);
            return a + e * t;
        }

        static bool SegmentsIntersect(Vector2 p1, Vector2 p2, Vector2 q1, Vector2 q2, out Vector2 hit)
        {
            hit = Vector2.zero;
            Vector2 r = p2 - p1, s = q2 - q1;
            float denom = Cross(r, s);
            if (Mathf.Abs(denom) < Eps) return false;
            float t = Cross(q1 - p1, s) / denom;
            float u = Cross(q1 - p1, r) / denom;
            if (t < 0f || t > 1f || u < 0f || u > 1f) return false;
            hit = p1 + r * t;
            return true;
        }

        // Distance along the ray to segment a-b, or +infinity.
        static float RaySegment(Vector2 o, Vector2 d, Vector2 a, Vector2 b)
        {
            Vector2 e = b - a;
            float denom = Cross(d, e);
            if (Mathf.Abs(denom) < Eps) return float.PositiveInfinity;
            float t = Cross(a - o, e) / denom;
            float s = Cross(a - o, d) / denom;
            return t >= 0f && s >= 0f && s <= 1f ? t : float.PositiveInfinity;
        }

        // Distance along the ray to the circle's rim, or +infinity.
        static float RayCircle(Vector2 o, Vector2 d, Vector2 c, float r)
        {
            Vector2 m = o - c;
            float b = Vector2.Dot(m, d);
            float cc = Vector2.Dot(m, m) - r * r;
            if (cc > 0f && b > 0f) return float.PositiveInfinity;
            float disc = b * b - cc;
            if (disc < 0f) return float.PositiveInfinity;
            return Mathf.Max(0f, -b - Mathf.Sqrt(disc));
        }

        static float SignedArea(Vector2[] v)
        {
            float a = 0f;
            for (int i = 0; i < v.Length; i++) a += Cross(v[i], v[(i + 1) % v.Length]);
            return a * 0.5f;
        }
    }
}
