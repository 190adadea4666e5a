/*
 * Keeps a named graph of waypoints that other code fetches by name and walks at random. Awake
 * registers the set in a static table under m_setname and turns each joint into a one-way
 * neighbour link from m_from to m_to. OnDestroy unregisters it. Each point carries a 32-bit layer
 * mask, and lookups, random picks and spawn checks can be limited to one layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PointSet : MonoBehaviour {
    private static Dictionary<string, PointSet> _allsets;
    [SerializeField] public List<Point> m_points;
    [SerializeField] public List<Joint> m_joints;
    [SerializeField] public string m_setname = string.Empty;

    public static PointSet GetPointSet(string name) {
        // This is a Dictionary indexer, so an unknown name throws KeyNotFoundException. Before any
        // set has run Awake, the table is still null.
        return _allsets[name];
    }

    public bool IsPointValid(int index) {
        return index >= 0 && index < m_points.Count;
    }

    public void RemoveJointsWith(int index) {
        // Calling RemoveJointsWith and then DecrementAfter renumbers the joints after a point is
        // deleted. Removing point 2 drops its joints and turns a joint 3→5 into 2→4. These edit
        // only m_joints, while neighbour lists are built in Awake.
        m_joints.RemoveAll((joint) => { return joint.m_from == index || joint.m_to == index; });
    }

    public void DecrementAfter(int index) {
        m_joints.ForEach((joint) => {
            if (joint.m_from > index)
                joint.m_from--;

            if (joint.m_to > index)
                joint.m_to--;
        });
    }

    #region Mono

    private void Awake() {
        if (_allsets == null)
            _allsets = new Dictionary<string, PointSet>();

        _allsets.Add(m_setname, this);

        foreach (var point in m_points) {
            point.m_neighbours = new List<Point>();
        }

        foreach (var joint in m_joints) {
            m_points[joint.m_from].m_neighbours.Add(m_points[joint.m_to]);
        }
    }

    private void Start() {
    }

    private void OnDestroy() {
        _allsets.Remove(m_setname);
    }

    #endregion

    public Point GetNearestPoint(Vector3 pos) {
        var sel = m_points[0];
        var selDist = float.MaxValue;

        foreach (var point in m_points) {
            var dist = Vector3.Distance(point.m_pos, pos);
            // With <=, a later point wins a tie. An empty m_points throws on the first line.
            if (dist <= selDist) {
                selDist = dist;
                sel = point;
            }
        }
        return sel;
    }


    [Serializable]
    public class Point {
        [SerializeField] public Vector3 m_pos;
        [NonSerialized] public List<Point> m_neighbours;

        [SerializeField] private int _selMask;

        [SerializeField] public float m_radius = 1.0f;

        public bool this[int index] {
            // Bit index of the layer. C# masks int shift counts to five bits, so the getter and
            // the setter both map layer 33 to bit 1.
            get { return (_selMask & (1 << index)) != 0; }
            set {
                if (value)    _selMask |= (1 << (index & 31));
                else    _selMask &= ~(1 << (index & 31));
            }
        }

        public Point GetRandomAdjacentPoint() {
            return m_neighbours[UnityEngine.Random.Range(0, m_neighbours.Count)];
        }

        public Point GetRandomAdjacentPoint(int layer) {
            var selection = new List<Point>();
            m_neighbours.ForEach(p => {
                if (p[layer])
                    selection.Add(p);
            });
            return selection[UnityEngine.Random.Range(0, selection.Count)];
        }

        public Point GetRandomAdjacentPoint(Point from, int layer) {
            if (from == null)
                return GetRandomAdjacentPoint(layer);

            // Excludes the point the walker came from so it does not turn straight back. At a dead
            // end it returns from, which reverses the walk.
            var selection = new List<Point>();
            m_neighbours.ForEach(p => {
                if (p[layer] && p != from)
                    selection.Add(p);
            });

            if (selection.Count == 0)
                return from;

            return selection[UnityEngine.Random.Range(0, selection.Count)];
        }

        public Point GetRandomAdjacentPoint(Point from) {
            if (from == null)
                return GetRandomAdjacentPoint();

            var selection = new List<Point>(m_neighbours);

            // A point whose only neighbour is from sends the walk back. An empty neighbour list
            // throws at the index below.
            if (selection.Count == 1 && selection[0] == from)
                return from;

            if (selection.Contains(from))
                selection.Remove(from);

            return selection[UnityEngine.Random.Range(0, selection.Count)];
        }


        public Vector3 GetOffsetedAim(Vector3 from, Vector3 next, float offset) {
            // prev and n are horizontal perpendiculars of the incoming and outgoing segments.
            // Travelling along +z gives (-1,0,0), so a positive offset shifts left. On a straight
            // path with offset 1 and m_radius 2 this returns m_pos + (-2,0,0). On a full U-turn
            // the two cancel out and m_pos is returned.
            var prev = Vector3.Cross((this.m_pos - from).normalized, Vector3.up);
            var n = Vector3.Cross((next - this.m_pos).normalized, Vector3.up);
            return this.m_pos + ((prev + n) / 2.0f).normalized * offset * m_radius;
        }

        public bool CanSpawn(Camera cam, float mindist, float maxdist) {
            var dist = Vector3.Distance(cam.transform.position, m_pos);
            // Requires the distance to be strictly between mindist and maxdist and the point to be
            // reported out of view of the camera.
            return dist < maxdist && dist > mindist &&
                   !m_pos.IsInView(cam);
        }

        public bool CanSpawn(Camera cam, float mindist, float maxdist, int layer) {
            return CanSpawn(cam, mindist, maxdist) && this[layer];
        }

    }

    private List<Point> GetLayerPoints(int layer) {
        var sel = new List<Point>(20);
        m_points.ForEach(p => {
            if (p[layer])
                sel.Add(p);
        });
        return sel;
    }

    public Point GetNearestPoint(Vector3 pos, int layer) {
    var points = GetLayerPoints(layer);
        // Starts from m_points[0] even if that point is not on the layer, so when no point is on
        // the layer, m_points[0] is returned.
        var sel = m_points[0];
        var selDist = float.MaxValue;
        float dist;
        foreach (var point in points) {
            dist = Vector3.Distance(point.m_pos, pos);
            if (dist <= selDist) {
                selDist = dist;
                sel = point;
            }
        }
        return sel;
    }

    public Point GetRandomPoint() {
        return m_points[UnityEngine.Random.Range(0, m_points.Count)];
    }

    public Point GetRandomPoint(int layer) {
        var points = GetLayerPoints(layer);
        return points[UnityEngine.Random.Range(0, points.Count)];
    }

    [Serializable]
    public class Joint {
        public int m_from;
        public int m_to;

        public override bool Equals(object obj) {
            if (obj.GetType() == typeof (Joint)) {
                var com = obj as Joint;

                return m_from == com.m_from && m_to == com.m_to;
            }
            return base.Equals(obj);
        }
    }
}
