/*
 * Each frame, works out with raycasts which road points and traffic cars can be seen from this
 * object. Road points within 50 units go into RPV and their RoadPoint neighbours into RPS, then
 * RPS is flood-filled outward through each neighbour whose line of sight is clear, while points
 * judged hidden land in RPK and are not expanded. Cars farther than 50 units that stay hidden
 * build up time in CARTimer and are deactivated once it passes 15 seconds, and seeing them resets
 * it. RoadPoint reads CAR and CARTimer to set its Riad flag. All three point lists are rebuilt
 * from empty each frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class Trafic : MonoBehaviour
{
    /// <summary>
    /// Every road point considered; each, and each of its RPV neighbours, needs a RoadPoint
    /// component, since neighbours are read through GetComponent.
    /// </summary>
    public Transform[] RP;
    /// <summary>
    /// Working frontier for the current frame; entries appended while it is being walked are
    /// visited in the same frame.
    /// </summary>
    public List<Transform> RPS;
    /// <summary>
    /// Road points within 50 units this frame; also keeps those points from being added to RPS.
    /// </summary>
    public List<Transform> RPV;
    /// <summary>
    /// Points reached but judged hidden; they are drawn in cyan and their neighbours are not
    /// explored.
    /// </summary>
    public List<Transform> RPK;
    /// <summary>
    /// CAR and CARTimer are matched by index: CARTimer[c] holds the seconds car c has stayed
    /// hidden, so CARTimer needs at least as many entries as CAR.
    /// </summary>
    public List<GameObject> CAR;
    public List<float> CARTimer;
    public Transform RPsr;
    public Quaternion RPN;
    public object RPvr;
    public float Dist = 0;
    public float DistS1 = 0f;
    public float DistS2 = 0f;
    public float DistM1 = 0f;
    public float DistM2 = 0f;
    public float RndF1 = 0f;
    public float RndF2 = 0f;
    public float RndF3 = 0f;
    public float RndF4 = 0f;
    public float Timer = 0f;
    public int RndI1 = 0;
    public int RndI2 = 0;
    public int RndI3 = 0;
    public int RndI4 = 0;
    public int RPSp = 0;
    public int count = 0;
    /// <summary>
    /// Height added to the ray origin for the second, raised line-of-sight test.
    /// </summary>
    public int HelCo;
    public int MColMa = 0;
    public int SColMa = 0;
    public bool FlagD = false;
    public bool FlagS = false;
    public GameObject[] Cars;
    public Object CarVr;
    public Color Cl;
    // Start is called before the first frame update
    void Start()
    {
        // Zeroes the local position, placing this object at its parent's origin, or at the world
        // origin if it has no parent.
        transform.localPosition = new Vector3(0, 0, 0);
    }

    // Update is called once per frame
    void Update()
    {

        // While FlagS is true, Timer counts seconds; once it passes 5 both are reset, so a set
        // FlagS clears itself after a little over 5 seconds.
        if(FlagS == true)
		{
            Timer = Timer + Time.deltaTime;
        }
        if(Timer > 5)
		{
            FlagS = false;
            Timer = 0;
		}
        for (int c = 0; c<RP.Length; c++)
        {
            // Plain 3D Euclidean distance; a point offset (30, 0, 40) gives exactly 50 and is not
            // collected, because the test is strict.
            Dist = Mathf.Sqrt(Mathf.Pow(RP[c].transform.position.x - transform.position.x, 2) + Mathf.Pow(RP[c].transform.position.y - transform.position.y, 2) + Mathf.Pow(RP[c].transform.position.z - transform.position.z, 2));
            if(Dist<50)
            {
                RPV.Add(RP[c]);
            }
        }

        for (int i = 0; i<RPV.Count; i++)
        {
            // Adds each neighbour of a nearby point to RPS unless that neighbour is itself in RPV;
            // FlagD marks a match and is cleared before the next neighbour.
            for (int v = 0; v<RPV[i].GetComponent<RoadPoint>().RPV.Length; v++)
            {
                for(int j=0; j< RPV.Count; j++)
                {
                    if(RPV[j] == RPV[i].GetComponent<RoadPoint>().RPV[v])
                    {
                        FlagD = true;
                    }
                }
                if(FlagD == false)
                    RPS.Add(RPV[i].GetComponent<RoadPoint>().RPV[v]);
                FlagD = false;
            }
            // Blue debug rays mark the nearby points in the Scene view.
            Debug.DrawRay(transform.position, -(transform.position - RPV[i].transform.position), Color.blue);
        }
        // RPS.Count is read again on every pass, so neighbours appended inside this loop are
        // visited later in it, giving a breadth-first spread through visible points that stops
        // once no new neighbour is appended.
        for (int c = 0; c < RPS.Count; c++)
        {
            DistS1 = Mathf.Sqrt(Mathf.Pow(RPS[c].transform.position.x - transform.position.x, 2) + Mathf.Pow(RPS[c].transform.position.y - transform.position.y, 2) + Mathf.Pow(RPS[c].transform.position.z - transform.position.z, 2));
            
            // The direction is the point's position minus this object's, so the ray aims straight
            // at the point and reaches at most 150 units.
            Ray ray = new Ray(transform.position, -(transform.position - RPS[c].transform.position));
            RaycastHit hit;
            // A ray that hits nothing within 150 units counts as a clear view, and the point is
            // expanded in the final else branch.
            if (Physics.Raycast(ray, out hit, 150))
            {
                // A hit nearer than the point means something lies between them; a hit at or past
                // it means the view reaches the point.
                if (DistS1 > hit.distance)
                {
                    // Colliders with these five tags can be looked over, so the test is retried
                    // from a raised origin; any other collider in the way marks the point hidden.
                    if (hit.collider.tag == "CarBo" || hit.collider.tag == "CarOb" || hit.collider.tag == "ObjUl" || hit.collider.tag == "Player" || hit.collider.tag == "Bot")
                    {
                        // Same distance measured from the lifted origin; with HelCo 2 and this
                        // object at y 1, the raised ray starts at y 3.
                        DistS2 = Mathf.Sqrt(Mathf.Pow(RPS[c].transform.position.x - transform.position.x, 2) + Mathf.Pow(RPS[c].transform.position.y - (transform.position.y + HelCo), 2) + Mathf.Pow(RPS[c].transform.position.z - transform.position.z, 2));
                        Ray ray1 = new Ray(new Vector3(transform.position.x, transform.position.y + HelCo, transform.position.z), -(new Vector3(transform.position.x, transform.position.y + HelCo, transform.position.z) - RPS[c].transform.position));
                        RaycastHit hit1;
                        // If the raised ray hits nothing within 150 units, the point goes to RPK
                        // instead of being expanded.
                        if (Physics.Raycast(ray1, out hit1, 150))
                        {
                            if (DistS2 > hit1.distance)
                            {
                                // A tagged collider in the raised ray still lets the point be
                                // expanded; only a collider without one of these tags sends it to
                                // RPK.
                                if (hit1.collider.tag == "CarBo" || hit1.collider.tag == "CarOb" || hit1.collider.tag == "ObjUl" || hit1.collider.tag == "Player" || hit1.collider.tag == "Bot")
                                {
                                    // Appends each neighbour found in neither RPS nor RPV; the
                                    // same search is repeated in each branch below that counts the
                                    // point as visible.
                                    for (int v = 0; v < RPS[c].GetComponent<RoadPoint>().RPV.Length; v++)
                                    {
                                        bool found = false;
                                        for (int g = 0; g < RPS.Count; g++)
                                        {
                                            if (RPS[g] == RPS[c].GetComponent<RoadPoint>().RPV[v])
                                            {
                                                found = true;
                                            }
                                        }
                                        for (int q = 0; q<RPV.Count; q++)
                                        {
                                            if (RPV[q] == RPS[c].GetComponent<RoadPoint>().RPV[v])
                                            {
                                                found = true;
                                            }
                                        }
                                        if (found == false)
                                        {
                                            RPS.Add (RPS[c].GetComponent<RoadPoint>().RPV[v]);
                                            
                                        }
                                        

                                    }
                                   
                                }
                                else
                                    RPK.Add(RPS[c]);                                
                            }
                            else
                            {
                                // The raised ray's hit lies at or past the point, so the point is
                                // visible and its neighbours are expanded.
                                for (int v = 0; v < RPS[c].GetComponent<RoadPoint>().RPV.Length; v++)
                                {
                                    bool found = false;
                                    for (int g = 0; g < RPS.Count; g++)
                                    {
                                        if (RPS[g] == RPS[c].GetComponent<RoadPoint>().RPV[v])
                                        {
                                            found = true;
                                        }
                                    }
                                    for (int q = 0; q < RPV.Count; q++)
                                    {
                                        if (RPV[q] == RPS[c].GetComponent<RoadPoint>().RPV[v])
                                        {
                                            found = true;
                                        }
                                    }
                                    if (found == false)
                                    {
                                        RPS.Add(RPS[c].GetComponent<RoadPoint>().RPV[v]);

                                    }

                                }
                            }
                        }
                        else
                        {
                            RPK.Add(RPS[c]);
                        }
                        // Gray debug ray shows the raised test for this point.
                        Debug.DrawRay(new Vector3(transform.position.x, transform.position.y + HelCo, transform.position.z), -(new Vector3(transform.position.x, transform.position.y + HelCo, transform.position.z) - RPS[c].transform.position), Color.gray);
                    }

                    else
                    {
                        RPK.Add(RPS[c]);
                    }
                }
                else
                {
                    // The first ray's hit lies at or past the point, so the view is clear.
                    for (int v = 0; v < RPS[c].GetComponent<RoadPoint>().RPV.Length; v++)
                    {
                        bool found = false;
                        for (int g = 0; g < RPS.Count; g++)
                        {
                            if (RPS[g] == RPS[c].GetComponent<RoadPoint>().RPV[v])
                            {
                                found = true;
                            }
                        }
                        for (int q = 0; q < RPV.Count; q++)
                        {
                            if (RPV[q] == RPS[c].GetComponent<RoadPoint>().RPV[v])
                            {
                                found = true;
                            }
                        }
                        if (found == false)
                        {
                            RPS.Add(RPS[c].GetComponent<RoadPoint>().RPV[v]);

                        }

                    }
                }
            }
            else
            {
                // Nothing hit within 150 units, which is treated as visible.
                for (int v = 0; v < RPS[c].GetComponent<RoadPoint>().RPV.Length; v++)
                {
                    bool found = false;
                    for (int g = 0; g < RPS.Count; g++)
                    {
                        if (RPS[g] == RPS[c].GetComponent<RoadPoint>().RPV[v])
                        {
                            found = true;
                        }
                    }
                    for (int q = 0; q < RPV.Count; q++)
                    {
                        if (RPV[q] == RPS[c].GetComponent<RoadPoint>().RPV[v])
                        {
                            found = true;
                        }
                    }
                    if (found == false)
                    {
                        RPS.Add(RPS[c].GetComponent<RoadPoint>().RPV[v]);

                    }

                }
            }
            // Black debug rays mark every RPS point, whether it turned out visible or not.
            Debug.DrawRay(transform.position, -(transform.position - RPS[c].transform.position), Color.black);
            
        }
        for (int c = 0; c < RPK.Count; c++)
        {
            // Cyan marks the points judged hidden this frame.
            Debug.DrawRay(transform.position, -(transform.position - RPK[c].transform.position), Color.cyan);

        }

        // Cars within 50 units skip every test, so their timers neither grow nor reset.
        for (int c = 0; c < CAR.Count; c++)
        {
            DistM1 = Mathf.Sqrt(Mathf.Pow(CAR[c].transform.position.x - transform.position.x, 2) + Mathf.Pow(CAR[c].transform.position.y - transform.position.y, 2) + Mathf.Pow(CAR[c].transform.position.z - transform.position.z, 2));

            if (DistM1 > 50)
            {
                // Same two-ray line-of-sight test as for road points, aimed at the car's transform
                // position.
                Ray ray = new Ray(transform.position, -(transform.position - CAR[c].transform.position));
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, 150))
                {
                    if (DistM1 > hit.distance)
                    {
                        if (hit.collider.tag == "CarBo" || hit.collider.tag == "CarOb" || hit.collider.tag == "ObjUl" || hit.collider.tag == "Player" || hit.collider.tag == "Bot")
                        {
                            DistM2 = Mathf.Sqrt(Mathf.Pow(CAR[c].transform.position.x - transform.position.x, 2) + Mathf.Pow(CAR[c].transform.position.y - (transform.position.y + HelCo), 2) + Mathf.Pow(CAR[c].transform.position.z - transform.position.z, 2));
                            Ray ray1 = new Ray(new Vector3(transform.position.x, transform.position.y + HelCo, transform.position.z), -(new Vector3(transform.position.x, transform.position.y + HelCo, transform.position.z) - CAR[c].transform.position));
                            RaycastHit hit1;
                            if (Physics.Raycast(ray1, out hit1, 150))
                            {
                                if (DistM2 > hit1.distance)
                                {
                                    // Only a raised ray stopped by a collider without one of the
                                    // five tags counts as hidden here; a tagged collider leaves
                                    // the timer unchanged this frame.
                                    if (!(hit1.collider.tag == "CarBo" || hit1.collider.tag == "CarOb" || hit1.collider.tag == "ObjUl" || hit1.collider.tag == "Player" || hit1.collider.tag == "Bot"))
                                    {
                                        // The timer adds seconds while the car is hidden, and once
                                        // it exceeds 15 the car is deactivated; at 60 fps each
                                        // hidden frame adds about 0.0167, so roughly 900
                                        // consecutive hidden frames pass before SetActive(false).
                                        if (CARTimer[c] <= 15f)
                                        {
                                            CARTimer[c] = CARTimer[c] + Time.deltaTime;
                                        }
                                        if (CARTimer[c] > 15f)
                                        {
                                            CAR[c].SetActive(false);
                                        }
                                        Debug.DrawRay(transform.position, -(transform.position - CAR[c].transform.position), Color.magenta);
                                    }
                                }
                                else
                                {
                                    // The raised ray reaches the car, so it counts as seen and its
                                    // timer resets.
                                    CARTimer[c] = 0;
                                    Debug.DrawRay(transform.position, -(transform.position - CAR[c].transform.position), Color.green);
                                }
                            }
                            else
                            {
                                // A raised ray that hits nothing within 150 units also counts as
                                // hidden.
                                if (CARTimer[c] <= 15f)
                                {
                                    CARTimer[c] = CARTimer[c] + Time.deltaTime;
                                }
                                if (CARTimer[c] > 15f)
                                {
                                    CAR[c].SetActive(false);
                                }
                                Debug.DrawRay(transform.position, -(transform.position - CAR[c].transform.position), Color.magenta);
                            }
                            // Red debug ray shows the raised test for this car.
                            Debug.DrawRay(new Vector3(transform.position.x, transform.position.y + HelCo, transform.position.z), -(new Vector3(transform.position.x, transform.position.y + HelCo, transform.position.z) - CAR[c].transform.position), Color.red);
                        }
                        else
                        {
                            // A collider without one of the five tags blocks the first ray, so the
                            // car counts as hidden and its timer grows.
                            if (CARTimer[c] < 15f)
                            {
                                CARTimer[c] = CARTimer[c] + Time.deltaTime;
                            }
                            if (CARTimer[c] > 15f)
                            {
                                CAR[c].SetActive(false);
                            }
                            Debug.DrawRay(transform.position, -(transform.position - CAR[c].transform.position), Color.magenta);
                        }
                    }
                    else
                    {
                        // The first ray's hit lies at or past the car, so it is visible and its
                        // timer resets.
                        CARTimer[c] = 0;
                        Debug.DrawRay(transform.position, -(transform.position - CAR[c].transform.position), Color.green);
                    }
                }
                else
                {
                    // Nothing hit within 150 units, so the car counts as visible.
                    CARTimer[c] = 0;
                    Debug.DrawRay(transform.position, -(transform.position - CAR[c].transform.position), Color.green);
                }
            }
        }

        // The collection step at the top only appends, so clearing here gives the next frame empty
        // lists instead of letting entries pile up.
        RPS.Clear();
        RPV.Clear();
        RPK.Clear();
    }

    /// <summary>
    /// When the scene with build index 0 loads, this removes only this component; the GameObject
    /// stays.
    /// </summary>
    private void OnLevelWasLoaded(int level)
	{
        if(level == 0)
		{
            Destroy(this);
		}
	}

}
