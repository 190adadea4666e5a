/*
 * Keeps up to m_count spawned prefabs near the camera on a shared PointSet. A coroutine started in
 * Start loops through three waits of m_updatetime/3. It tops up the pool at eligible points,
 * despawns distant unseen objects, and on its first pass checks whether every spawner has passed
 * once. All spawners share a static list, so the last one to finish its first pass notifies
 * GameManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using CharacterSystem;

using Random = UnityEngine.Random;

public class TrafficSpawner : MonoBehaviour {
    public GameObject[] m_prefabs;
    public string m_pointset;
    public int m_spawnGroup;
    public int m_count;
    public float m_mindist;
    public float m_maxdist;
    public float m_updatetime;

    public float m_height;

    private static List<TrafficSpawner> _allSpawners;

    private List<GameObject> _pool;

    private PointSet _pointSet;

    private Camera _camera;

    private bool _passed = false;

    private IEnumerator MUpdate() {
        while (true)
        {
            var dif = m_count - _pool.Count;
            if (dif > 0)
            {
                var points = new List<PointSet.Point>(15);
                foreach (var p in _pointSet.m_points)
                {
                    // A negative m_spawnGroup accepts any point. Otherwise the point must also be
                    // on that layer.
                    bool k = m_spawnGroup < 0 ? p.CanSpawn(_camera, m_mindist, m_maxdist) : p.CanSpawn(_camera, m_mindist, m_maxdist, m_spawnGroup);
                    if(k)
                        points.Add(p);
                }

                points.Shuffle();
                yield return new WaitForSeconds(m_updatetime / 3.0f);

                // Spawns at most dif objects and at most one per eligible point, one per frame.
                // Because i stays below points.Count, each pick is a different shuffled point.
                for (var i = 0; i < dif && i < points.Count; i++)
                {
                    var go = SpawnRandom(points[i%points.Count]);
                    go.SendMessage("OnTrafficSpawn", SendMessageOptions.DontRequireReceiver);
                    var ai = go.GetComponent<CharacterSystem.PointWanderingAI>();
                    if (ai)
                        ai.m_pointLayer = m_spawnGroup;
                    _pool.Add(go);
                    yield return null;
                }
            }
            yield return new WaitForSeconds(m_updatetime / 3.0f);

            _pool.ForEach(go => {
                if (go != null && !go.transform.position.IsInView(_camera) && Vector3.Distance(go.transform.position, _camera.transform.position)
      > m_maxdist)
                    Destroy(go);
            });
            // Destroy takes effect at the end of the frame, so objects destroyed just above leave
            // _pool on a later pass. This line also drops objects destroyed elsewhere.
            _pool.RemoveAll(go => go == null);

            if (!_passed)
            {
                var arepassed = true;
                // Only the spawner that finds all the others already passed sends
                // OnTrafficFirstPass. Its own flag is set after the check.
                _allSpawners.ForEach(sp => { if (sp != this && !sp._passed) arepassed = false; });
                if (arepassed)
                {
                    Debug.Log("Spawned all");
                    GameManager.m_singleton.SendMessage("OnTrafficFirstPass", SendMessageOptions.DontRequireReceiver);
                }
                Debug.Log(gameObject.name + " spawned all that he wants");
            }
            _passed = true;
            yield return new WaitForSeconds(m_updatetime / 3.0f);
        }
    }

    public GameObject SpawnRandom() {
        return Instantiate(m_prefabs[Random.Range(0, m_prefabs.Length)]);
    }

    public GameObject SpawnRandom(PointSet.Point point) {
        var go = Instantiate(m_prefabs[Random.Range(0, m_prefabs.Length)],
            point.m_pos + Vector3.up * m_height,
            Quaternion.identity) as GameObject;
        return go;
    }


    private void Awake() {
        _pool = new List<GameObject>(m_count);
        if (_allSpawners == null)
            _allSpawners = new List<TrafficSpawner>();
        _allSpawners.Add(this);
    }

    private void OnDestroy() {
        _allSpawners.Remove(this);
    }

    private void Start() {
        // PointSet registers in Awake, so this lookup in Start finds it. An unknown m_pointset
        // throws here.
        _pointSet = PointSet.GetPointSet(m_pointset);
        _camera = CameraRig.m_singleton.GetComponent<Camera>();

        StartCoroutine("MUpdate");
    }

    private void Update() {
    }
}
