/*
 * Turns a looping list of waypoints into a timeline of key points and answers position, velocity,
 * rotation and angular speed for any time on it. The constructor builds route once. It starts with
 * a key at the last waypoint. Then, for each waypoint, it adds an optional wait at the previous
 * waypoint and a move to this one. When acceleration is positive, each move is split into
 * acceleration, uniform-motion and deceleration keys. Each lookup wraps the time by the last key's
 * time and scans for the first key later than it. That key's type decides how to interpolate from
 * the key before it.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Diagnostics;

namespace Telranex
{
    public class RouteSolver
    {
        /// <summary>
        /// Keys are in ascending time. Each key's type describes the motion from the previous key
        /// to it, and the last key's time is the loop period.
        /// </summary>
        private List<RouteSolverPoint> route;
        private Transform routeUser;
        /// <summary>
        /// A value that is not positive, such as the default -1, means no ramps: motion between
        /// waypoints is uniform.
        /// </summary>
        private float acceleration;

        /// <summary>
        /// Needs at least one waypoint. The lookups also need at least one wait or move, so that
        /// route gets a second key with a positive time.
        /// </summary>
        public RouteSolver(Transform routeUser, List<IWaypoint> waypoints, float acceleration = -1)
        {
            this.acceleration = acceleration;
            this.routeUser = routeUser;


            this.route = new List<RouteSolverPoint>();

            // route[0] puts the user at the last waypoint at time 0, so the loop closes back on
            // it.
            route.Add(new RouteSolverPoint());

            route[0].localPosition = CalcUserLocalPos(waypoints[waypoints.Count - 1]);
            route[0].globalPosition = waypoints[waypoints.Count - 1].Position;
            route[0].time = 0;
            route[0].rotAngle = 0;
            route[0].rotSpeed = 0;
            route[0].type = RouteSolverPoint.RoutePointType.Waiting;
            route[0].waypoint = waypoints[waypoints.Count - 1];


            int endpoint = 0;
            int curpoint = 1;
            for (; endpoint < waypoints.Count; endpoint++)
            {
                IWaypoint idlepoint;
                if (endpoint == 0)
                {
                    // The wait before the first move belongs to the last waypoint, since the route
                    // starts there.
                    idlepoint = waypoints[waypoints.Count - 1];
                }
                else
                {
                    idlepoint = waypoints[(endpoint - 1) % waypoints.Count];
                }

                if (idlepoint.WaitTime > 0)
                {
                    route.Add(new RouteSolverPoint());
                    route[curpoint].localPosition = route[curpoint - 1].localPosition;
                    route[curpoint].globalPosition = route[curpoint - 1].globalPosition; //для вычислений с трением и деформациями 
                    route[curpoint].time = route[curpoint - 1].time + idlepoint.WaitTime;
                    route[curpoint].rotAngle = route[curpoint - 1].rotAngle + idlepoint.WaitRotAngle;
                    // Degrees per second while waiting: a 90 degree turn over 3 seconds gives 30.
                    route[curpoint].rotSpeed = idlepoint.WaitRotAngle / idlepoint.WaitTime;
                    route[curpoint].type = RouteSolverPoint.RoutePointType.Waiting;
                    route[curpoint].waypoint = idlepoint;
                    curpoint++;
                }


                // A zero MoveSpeed adds no motion keys, so the next wait happens where the user
                // already is.
                if (waypoints[endpoint].MoveSpeed != 0)
                {
                    float accTime = 0;
                    float accDist = 0;

                    int startRotAngle = route[curpoint - 1].rotAngle;
                    double startTime = route[curpoint - 1].time;
                    int startpoint = curpoint;

                    float routeParamA;

                    if (acceleration > 0)
                    {
                        // accTime = v/a and accDist = a·t²/2; with speed 2 and acceleration 1,
                        // ramping takes 2 s and covers 2 m.
                        accTime = waypoints[endpoint].MoveSpeed / acceleration;
                        accDist = (acceleration * Mathf.Pow(accTime, 2)) / 2;

                        // Both ramps must fit: with accDist 2 the leg must be longer than 4 m,
                        // otherwise only an error is logged.
                        if ((Vector3.Distance(route[curpoint - 1].globalPosition, waypoints[endpoint].Position) - accDist * 2) <= 0)
                        {
                            UnityEngine.Debug.LogError("Acceleration too low");
                        }

                        route.Add(new RouteSolverPoint());
                        // This is the fraction of the leg covered while ramping up. On a 10 m leg
                        // with accDist 2 it is 0.2, so this key is 2 m along and 2 s later.
                        routeParamA = accDist / Vector3.Distance(route[curpoint - 1].globalPosition, waypoints[endpoint].Position);
                        route[curpoint].localPosition = Vector3.Lerp(route[curpoint - 1].localPosition, CalcUserLocalPos(waypoints[endpoint]), routeParamA);
                        route[curpoint].globalPosition = Vector3.Lerp(route[curpoint - 1].globalPosition, waypoints[endpoint].Position, routeParamA);
                        route[curpoint].time = route[curpoint - 1].time + accTime;
                        route[curpoint].rotAngle = startRotAngle + (int)Mathf.Lerp(0, waypoints[endpoint].MoveRotAngle, routeParamA);
                        route[curpoint].type = RouteSolverPoint.RoutePointType.Acceleration;
                        route[curpoint].waypoint = waypoints[endpoint];
                        curpoint++;
                    }

                    route.Add(new RouteSolverPoint());
                    // Measured from the acceleration key, this key stops accDist short of the
                    // waypoint. In the example 8 m remain, and (8 − 2) / 8 = 0.75 puts the key at
                    // the 8 m mark, reached 6 / 2 = 3 s later. With no acceleration accDist is 0,
                    // and the key lands on the waypoint.
                    routeParamA = (Vector3.Distance(waypoints[endpoint].Position, route[curpoint - 1].globalPosition) - accDist) / Vector3.Distance(waypoints[endpoint].Position, route[curpoint - 1].globalPosition);
                    route[curpoint].localPosition = Vector3.Lerp(route[curpoint - 1].localPosition, CalcUserLocalPos(waypoints[endpoint]), routeParamA);
                    route[curpoint].globalPosition = Vector3.Lerp(route[curpoint - 1].globalPosition, waypoints[endpoint].Position, routeParamA);
                    route[curpoint].time = route[curpoint - 1].time + Vector3.Distance(route[curpoint].globalPosition, route[curpoint - 1].globalPosition) / waypoints[endpoint].MoveSpeed;
                    // Rotation is spread by distance over the whole leg: with MoveRotAngle 90 the
                    // three keys hold 18, 72 and 90 degrees past the start, truncated to int.
                    route[curpoint].rotAngle = startRotAngle + (int)Mathf.Lerp(0, waypoints[endpoint].MoveRotAngle, 1 - accDist / Vector3.Distance(route[startpoint - 1].globalPosition, waypoints[endpoint].Position));
                    route[curpoint].type = RouteSolverPoint.RoutePointType.UniformMotion;
                    // value holds the cruise speed; the Deceleration branches read it from this
                    // key as the speed the ramp-down starts from.
                    route[curpoint].value = waypoints[endpoint].MoveSpeed;
                    route[curpoint].waypoint = waypoints[endpoint];
                    curpoint++;

                    if (acceleration > 0)
                    {
                        route.Add(new RouteSolverPoint());
                        route[curpoint].localPosition = CalcUserLocalPos(waypoints[endpoint]);
                        route[curpoint].globalPosition = waypoints[endpoint].Position;
                        route[curpoint].time = route[curpoint - 1].time + accTime;
                        route[curpoint].rotAngle = startRotAngle + waypoints[endpoint].MoveRotAngle;
                        route[curpoint].type = RouteSolverPoint.RoutePointType.Deceleration;
                        route[curpoint].waypoint = waypoints[endpoint];
                        curpoint++;
                    }


                    // routeTime spans the whole leg, 2 + 3 + 2 = 7 s in the example, so every key
                    // of the leg gets the same rotSpeed, 90 / 7 ≈ 12.9 degrees per second.
                    var routeTime = route[curpoint - 1].time - startTime;

                    for (int i = startpoint; i < route.Count; i++)
                    {
                        route[i].rotSpeed = route[i].waypoint.MoveRotAngle / (float)routeTime;
                    }
                }
            }

            // Rounding the last time to milliseconds sets the loop period used by every modulo
            // below.
            route[route.Count - 1].time = Math.Round(route[route.Count - 1].time, 3);
        }



        /// <summary>
        /// Expresses the waypoint in routeUser's parent space, matching it exactly when routeUser's
        /// local scale is 1. It uses routeUser's transform as it is when this runs. It only runs in
        /// the constructor, so later moves of routeUser don't change the stored keys.
        /// </summary>
        private Vector3 CalcUserLocalPos(IWaypoint waypoint)
        {
            return routeUser.transform.localPosition + routeUser.transform.localRotation * routeUser.worldToLocalMatrix.MultiplyPoint3x4(waypoint.Position);
        }




        public Vector3 GetSpeedByTime(double globalTime)
        {
            if (globalTime < 0)
            {
                return Vector3.zero;
            }

            Vector3 result = Vector3.zero;

            // With keys at 0, 2, 5 and 7, a time of 9.5 wraps to 2.5 and the scan stops at index
            // 2, a UniformMotion key. The scan always stops by the last key, because the wrapped
            // time is below the period.
            double localTime = globalTime % route[route.Count - 1].time;
            int curpoint = 1;
            for (; localTime >= route[curpoint].time; curpoint++) ;

            switch (route[curpoint].type)
            {
                case RouteSolverPoint.RoutePointType.Acceleration:
                    double accTime = localTime - route[curpoint - 1].time;
                    // Speed grows linearly from zero along the leg's world direction.
                    result = (float)(acceleration * accTime) * Vector3.Normalize(route[curpoint].globalPosition - route[curpoint - 1].globalPosition);
                    break;

                case RouteSolverPoint.RoutePointType.Deceleration:
                    double deaccTime = localTime - route[curpoint - 1].time;

                    // The key before a Deceleration key is the UniformMotion key, whose value is
                    // the speed the ramp-down starts from.
                    result = (float)(route[curpoint - 1].value - acceleration * deaccTime) * Vector3.Normalize(route[curpoint].globalPosition - route[curpoint - 1].globalPosition);
                    break;

                case RouteSolverPoint.RoutePointType.UniformMotion:
                    result = (float)route[curpoint].value * Vector3.Normalize(route[curpoint].globalPosition - route[curpoint - 1].globalPosition);
                    break;

                case RouteSolverPoint.RoutePointType.Waiting:
                    result = Vector3.zero;
                    break;

                default:
                    break;
            }

            if (result.magnitude > 0)
            {
                return result;
            }

            return Vector3.zero;
        }

        public Vector3 GetLocalPositionByTime(double globalTime)
        {
            if (globalTime < 0)
            {
                return route[0].localPosition;
            }

            Vector3 result = Vector3.one;

            double localTime = globalTime % route[route.Count - 1].time;
            int curpoint = 1;
            for (; localTime >= route[curpoint].time; curpoint++) ;

            switch (route[curpoint].type)
            {
                case RouteSolverPoint.RoutePointType.Acceleration:
                    double accTime = localTime - route[curpoint - 1].time;
                    // This is the distance a·t²/2 as a fraction of the ramp's length: with
                    // acceleration 1, after 1 s it covers 0.5 of 2 m, a parameter of 0.25.
                    double accTimeDist = (acceleration * Mathf.Pow((float)accTime, 2)) / 2 / Vector3.Distance(route[curpoint].localPosition, route[curpoint - 1].localPosition);
                    result = Vector3.Lerp(route[curpoint - 1].localPosition, route[curpoint].localPosition, (float)accTimeDist);
                    break;

                case RouteSolverPoint.RoutePointType.Deceleration:
                    double deaccTime = localTime - route[curpoint - 1].time;
                    // This is the distance v·t − a·t²/2 from the start of the ramp-down, as a
                    // fraction of its length.
                    double deaccTimeDist = (route[curpoint - 1].value * deaccTime - (acceleration * Mathf.Pow((float)deaccTime, 2)) / 2) / Vector3.Distance(route[curpoint].localPosition, route[curpoint - 1].localPosition);
                    result = Vector3.Lerp(route[curpoint - 1].localPosition, route[curpoint].localPosition, (float)deaccTimeDist);
                    break;

                case RouteSolverPoint.RoutePointType.UniformMotion:
                    double moveTimeParam = (localTime - route[curpoint - 1].time) / (route[curpoint].time - route[curpoint - 1].time);

                    result = Vector3.Lerp(route[curpoint - 1].localPosition, route[curpoint].localPosition, (float)moveTimeParam);
                    break;

                case RouteSolverPoint.RoutePointType.Waiting:
                    result = route[curpoint].localPosition;
                    break;

                default:
                    break;
            }

            return result;
        }

        public Vector3 GetRotByTime(double globalTime)
        {
            if (globalTime < 0)
            {
                return Vector3.up * route[0].rotAngle;
            }
            // The absolute total rotation of one loop, reduced mod 360; zero means each loop ends
            // at the orientation it started from.
            var routeRotAngle = ((int)Mathf.Sign(route[route.Count - 1].rotAngle) * route[route.Count - 1].rotAngle) % 360;
            if (routeRotAngle == 0)
            {
                return Vector3.up * GetRotByRouteTime(globalTime % route[route.Count - 1].time);
            }
            // After 360 / gcd loops the accumulated turn is a whole number of turns, so time wraps
            // over that many loops. With a 90 degree loop of 7 s, gcd is 90 and the wrap is 28 s.
            // A time of 20 then gives two whole loops, 180 degrees, plus the angle at 6 s.
            int gcd = MathfUtils.GreatestCommonDivisor(360, routeRotAngle);
            double innerLoopTime = (360 / gcd) * route[route.Count - 1].time;
            var innerLoopGlobalTime = globalTime % innerLoopTime;
            var outLoop = Mathf.FloorToInt((float)(innerLoopGlobalTime / route[route.Count - 1].time));
            var innerLoopTimeRest = innerLoopGlobalTime - outLoop * route[route.Count - 1].time;
            float innerLoopAngle = GetRotByRouteTime(innerLoopTimeRest);
            float rotAngle = outLoop * route[route.Count - 1].rotAngle + innerLoopAngle;
            return Vector3.up * rotAngle;
        }

        private float GetRotByRouteTime(double routeTime)
        {
            if (routeTime < 0)
            {
                return route[0].rotAngle;
            }
            int curpoint = 1;
            for (; routeTime >= route[curpoint].time; curpoint++) ;
            // Rotation is interpolated linearly in time between keys, whatever the ramp type.
            float routeTimeParam = (float)((routeTime - route[curpoint - 1].time) / (route[curpoint].time - route[curpoint - 1].time));
            return Mathf.Lerp(route[curpoint - 1].rotAngle, route[curpoint].rotAngle, routeTimeParam);
        }

        public Vector3 GetAngularSpeedByTime(double globalTime)
        {
            if (globalTime < 0)
            {
                return Vector3.zero;
            }
            double localTime = globalTime % route[route.Count - 1].time;
            int curpoint = 1;
            for (; localTime >= route[curpoint].time; curpoint++) ;
            // Returns the leg's degrees-per-second rate, converted to radians, around Y.
            return new Vector3(0, route[curpoint].rotSpeed * Mathf.Deg2Rad, 0);
        }

        public RouteSolverPoint GetRouteSolverPointByTime(double globalTime)
        {
            if (globalTime < 0)
            {
                return route[0];
            }

            double localTime = globalTime % route[route.Count - 1].time;
            int curpoint = 1;
            for (; localTime >= route[curpoint].time; curpoint++) ;
            // The key returned ends the segment containing the time; it does not start it.
            return route[curpoint];
        }

        public double GetLocalTime(double globalTime)
        {
            // There is no negative check here: C# % keeps the sign of the dividend, so -1 gives -1
            // for any period above 1.
            return globalTime % route[route.Count - 1].time;
        }

        public class RouteSolverPoint
        {
            /// <summary>
            /// Seconds from the route start at which this key is reached.
            /// </summary>
            public double time;
            public Vector3 globalPosition;
            public Vector3 localPosition;
            /// <summary>
            /// Cumulative degrees around Y since the route start, not per leg.
            /// </summary>
            public int rotAngle;
            public float rotSpeed;
            public RoutePointType type;
            public double value;
            public IWaypoint waypoint;

            public enum RoutePointType
            {
                Waiting = 0,
                UniformMotion = 1,
                Acceleration = 2,
                Deceleration = 3
            }
        }
    }
}
