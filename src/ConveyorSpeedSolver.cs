/*
 * Builds a looping speed profile from a list of move-and-wait segments and answers which speed
 * applies at any moment. The constructor turns each ConveyorSpeed into consecutive timeline
 * points: an optional acceleration ramp, a constant-speed stretch, an optional deceleration ramp
 * and an optional wait. Each point stores the cumulative time at which its phase ends.
 * GetSpeedByTime wraps the requested time by the length of the whole cycle, finds the first point
 * that ends after it, and computes the speed for that phase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One segment of the cycle: travel at moveSpeed for moveTime seconds, ramps included, then stand
/// still for waitTime seconds if that is positive.
/// </summary>
[Serializable]
public class ConveyorSpeed
{
    public float moveSpeed;
    public float moveTime;
    public float waitTime;
}

public class ConveyorSpeedSolver
{
    /// <summary>
    /// A timeline point whose time is the moment its phase ends; conveyorSpeed is the segment that
    /// the phase belongs to.
    /// </summary>
    public class ConveyorSpeedPoint
    {
        public enum ConveyorPointType
        {
            Waiting,
            UniformMotion,
            Acceleration,
            Deceleration
        }

        public double time;
        public ConveyorPointType type;
        public ConveyorSpeed conveyorSpeed; 
    }

    /// <summary>
    /// Index 0 is a Waiting point at time 0 with no segment; it only marks where the first phase
    /// starts.
    /// </summary>
    private List<ConveyorSpeedPoint> speedMap;

    /// <summary>
    /// Zero or negative, including the default -1, turns ramps off, so speed jumps straight to
    /// moveSpeed and back to 0.
    /// </summary>
    private float acceleration;

    public ConveyorSpeedSolver(List<ConveyorSpeed> conveyorSpeeds, float acceleration = -1)
    {
        this.acceleration = acceleration;

        speedMap = new List<ConveyorSpeedPoint>();
        speedMap.Add(new ConveyorSpeedPoint());
        speedMap[0].type = ConveyorSpeedPoint.ConveyorPointType.Waiting;
        speedMap[0].time = 0;

        int currentConveyorSpeedIndex = 0;
        int currentTimeSpeedIndex = 1;
        while (currentConveyorSpeedIndex < conveyorSpeeds.Count)
        {
            float accelerTime = 0;
            if (acceleration > 0)
            {
                // Ramp length for this segment; moveSpeed -2 with acceleration 4 gives 0.5 s for
                // each ramp.
                accelerTime = Mathf.Abs(conveyorSpeeds[currentConveyorSpeedIndex].moveSpeed / acceleration);

                // This only logs; the points are still added, and the uniform phase then gets a
                // negative length.
                if (accelerTime * 2 > conveyorSpeeds[currentConveyorSpeedIndex].moveTime)
                {
                    Debug.LogError("Acceleration too low");
                }

                speedMap.Add(new ConveyorSpeedPoint());
                speedMap[currentTimeSpeedIndex].conveyorSpeed = conveyorSpeeds[currentConveyorSpeedIndex];
                speedMap[currentTimeSpeedIndex].type = ConveyorSpeedPoint.ConveyorPointType.Acceleration;
                speedMap[currentTimeSpeedIndex].time = speedMap[currentTimeSpeedIndex - 1].time + accelerTime;
                currentTimeSpeedIndex++;
            }

            speedMap.Add(new ConveyorSpeedPoint());
            speedMap[currentTimeSpeedIndex].conveyorSpeed = conveyorSpeeds[currentConveyorSpeedIndex];
            speedMap[currentTimeSpeedIndex].type = ConveyorSpeedPoint.ConveyorPointType.UniformMotion;
            // The two ramps are carved out of moveTime, so the segment still lasts moveTime in
            // total: with moveTime 3 and 0.5 s ramps, the phases end at 0.5, 2.5 and 3.0.
            speedMap[currentTimeSpeedIndex].time = speedMap[currentTimeSpeedIndex - 1].time + conveyorSpeeds[currentConveyorSpeedIndex].moveTime - accelerTime * 2;
            currentTimeSpeedIndex++;

            if (acceleration > 0)
            {
                speedMap.Add(new ConveyorSpeedPoint());
                speedMap[currentTimeSpeedIndex].conveyorSpeed = conveyorSpeeds[currentConveyorSpeedIndex];
                speedMap[currentTimeSpeedIndex].type = ConveyorSpeedPoint.ConveyorPointType.Deceleration;
                speedMap[currentTimeSpeedIndex].time = speedMap[currentTimeSpeedIndex - 1].time + accelerTime;
                currentTimeSpeedIndex++;
            }

            // A zero waitTime adds no point, so the next segment starts right after this one's
            // deceleration.
            if (conveyorSpeeds[currentConveyorSpeedIndex].waitTime > 0)
            {
                speedMap.Add(new ConveyorSpeedPoint());
                speedMap[currentTimeSpeedIndex].conveyorSpeed = conveyorSpeeds[currentConveyorSpeedIndex];
                speedMap[currentTimeSpeedIndex].type = ConveyorSpeedPoint.ConveyorPointType.Waiting;
                speedMap[currentTimeSpeedIndex].time = speedMap[currentTimeSpeedIndex - 1].time + conveyorSpeeds[currentConveyorSpeedIndex].waitTime;
                currentTimeSpeedIndex++;
            }

            currentConveyorSpeedIndex++;
        }

        // The last point's time is the cycle length used as the modulus in GetSpeedByTime;
        // rounding turns 4.00049 into 4.0.
        speedMap[speedMap.Count - 1].time = Math.Round(speedMap[speedMap.Count - 1].time, 3);
    }

    /// <summary>
    /// Continuing the example with waitTime 1, the cycle is 4 s: time 5.25 wraps to 1.25, which
    /// lands in the uniform phase (0.5–2.5) and gives -2; 0.25 gives -1 on the ramp.
    /// </summary>
    public float GetSpeedByTime(double globalTime)
    {
        float speed = 0;

        // The wrapped time is always below the last point's time, so the search below stops inside
        // the list.
        double localTime = globalTime % speedMap[speedMap.Count - 1].time;
        int index = 1;
        // The search starts at 1 to skip the start point; it stops at the first phase whose end
        // time is past localTime.
        while (localTime >= speedMap[index].time)
        {
            index++;
        }
        var type = speedMap[index].type;
        switch (type)
        {
            case ConveyorSpeedPoint.ConveyorPointType.Deceleration:
                double decelerTime = localTime - speedMap[index - 1].time;
                // Speed falls from |moveSpeed| by acceleration per second since the phase began,
                // then takes moveSpeed's sign: 2 - 4 * 0.25 = 1.
                speed = Mathf.Abs(speedMap[index].conveyorSpeed.moveSpeed) - acceleration * (float)decelerTime;
                if(speedMap[index].conveyorSpeed.moveSpeed < 0)
                {
                    speed = -speed;
                }
                break;
            case ConveyorSpeedPoint.ConveyorPointType.Waiting:
                speed = 0;
                break;
            case ConveyorSpeedPoint.ConveyorPointType.UniformMotion:
                speed = speedMap[index].conveyorSpeed.moveSpeed;
                break;
            case ConveyorSpeedPoint.ConveyorPointType.Acceleration:
                double accelerTime = localTime - speedMap[index - 1].time;
                // Speed rises from 0 at the rate of acceleration, then takes moveSpeed's sign.
                speed = acceleration * (float)accelerTime;
                if (speedMap[index].conveyorSpeed.moveSpeed < 0)
                {
                    speed = -speed;
                }
                break;
        }

        return speed;
    }
}
