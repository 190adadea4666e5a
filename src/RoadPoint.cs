/*
 * Sets Riad each frame to whether any car in the linked Trafic's CAR list is closer than 10 units
 * while its matching CARTimer is at most 15, so a car hidden for over 15 seconds does not count.
 */
using UnityEngine;

public class RoadPoint : MonoBehaviour
{
    public Transform[] RP;
    public Transform[] RPV;
    public Trafic Cube;
    public bool Stop = false;
    public bool Prov = false;
    public bool Riad = false;
    public bool Riad1 = false;
    public float Dist = 0;
    public float[] SpeedL1;
    public float[] SpeedL2;
    public int ColCar = 0;
    public Transform[] RPP;
    public Quaternion RPN;
    public float PosX;
    public float PosY;
    public float PosZ;
    // Start is called before the first frame update
    void Start()
    {
        // Built once from the three Euler angles, so later changes to PosX, PosY or PosZ have no
        // effect on RPN.
        RPN = Quaternion.Euler(PosX, PosY, PosZ);
    }

    // Update is called once per frame
    void Update()
    {
        // Riad1 collects the result over all cars, so an empty CAR list leaves Riad false.
        Riad1 = false;
        for (int c=0; c<Cube.CAR.Count; c++)
        {
            Dist = Mathf.Sqrt(Mathf.Pow(Cube.CAR[c].transform.position.x - transform.position.x, 2) + Mathf.Pow(Cube.CAR[c].transform.position.y - transform.position.y, 2) + Mathf.Pow(Cube.CAR[c].transform.position.z - transform.position.z, 2));
            if(Dist<10 && Cube.CARTimer[c] <= 15)
            {
                Riad1 = true;
            }
        }
        if(Riad1 == true)
        {
            Riad = true;
        }
        else
        {
            Riad = false;
        }
    }
}
