/*
 * Each game tick, gathers every vehicle of the two models held in subwayHi and subwayLo and
 * switches their collision on within 12 units of the player and off beyond that. A second pass
 * repeats the distance test from the player's vehicle, then a third turns collision on for all of
 * them on the tick the player leaves a vehicle. The field wasInVehicle carries the in-vehicle
 * state from one tick to the next.
 */
using GTA;
using GTA.Native;
using System;
using System.Collections.Generic;

namespace IV_EFLC
{
    public class SwervingFIX : Script
    {
        /// <summary>
        /// Fixed at false, so none of the on-screen messages below are ever shown.
        /// </summary>
        readonly bool ShowDisplayText = false;

        private bool wasInVehicle = false;

        public SwervingFIX()
        {
            // Zero asks for the handler to run on every script tick.
            Interval = 0;
            Tick += HandlingTrainCollision;
        }
        private void HandlingTrainCollision(object sender, EventArgs e)
        {
            Model subwayHi = new Model(2340978651u);
            Model subwayLo = new Model(800869680);

            List<Vehicle> vehicles = new List<Vehicle>();
            vehicles.AddRange(World.GetAllVehicles(subwayHi));
            vehicles.AddRange(World.GetAllVehicles(subwayLo));

            if (Player.Character.Exists())
            {
                foreach (Vehicle vehicle in vehicles)
                {
                    if (vehicle != null && vehicle.Exists())
                    {
                        float distance = vehicle.Position.DistanceTo(Player.Character.Position);
                        if (distance <= 12.0f)
                        {
                            Function.Call("SET_CAR_COLLISION", vehicle, true);
                            if (ShowDisplayText) Game.DisplayText("TRAIN COLLISION ACTIVATED", 2000);
                        }
                        else
                        {
                            Function.Call("SET_CAR_COLLISION", vehicle, false);
                            if (ShowDisplayText) Game.DisplayText("TRAIN COLLISION DEACTIVATED", 2000);
                        }
                    }
                }
            }

            // This pass runs after the on-foot pass, so whenever it runs, its distance result
            // overrides the first one for each vehicle.
            if (Player.Character.isInVehicle())
            {
                Vehicle playerVeh = Player.Character.CurrentVehicle;

                foreach (Vehicle vehicle in vehicles)
                {
                    if (vehicle != null && vehicle.Exists())
                    {
                        float distance = vehicle.Position.DistanceTo(playerVeh.Position);
                        if (distance <= 12.0f)
                        {
                            Function.Call("SET_CAR_COLLISION", vehicle, true);
                            if (ShowDisplayText) Game.DisplayText("TRAIN COLLISION ACTIVATED", 2000);
                        }
                        else
                        {
                            Function.Call("SET_CAR_COLLISION", vehicle, false);
                            if (ShowDisplayText) Game.DisplayText("TRAIN COLLISION DEACTIVATED", 2000);
                        }
                    }
                }
            }

            // Fires only on the tick after leaving a vehicle, overriding the first pass so every
            // listed vehicle has collision on; distance switching resumes on the next tick.
            if (wasInVehicle && !Player.Character.isInVehicle())
            {
                foreach (Vehicle vehicle in vehicles)
                {
                    if (vehicle != null && vehicle.Exists())
                    {
                        Function.Call("SET_CAR_COLLISION", vehicle, true);
                        if (ShowDisplayText) Game.DisplayText("TRAIN COLLISION ACTIVATED", 2000);
                    }
                }
            } 
                
            // Saved for the exit check on the next tick.
            wasInVehicle = Player.Character.isInVehicle();
        }
    }
}
