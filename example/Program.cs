/*
 * Runs a scripted twenty-second race with no window: it builds the track scene, sets up a player
 * car, an AI car and a hinder car with the same parameters, then steps all three by a fixed 1/60
 * second per frame. At the one-second mark it enables control for every car and starts the hinder.
 * It holds the left key from six to seven seconds, and it gives only the player a speed-up at ten
 * seconds and a wall collision at fifteen. Once a second it prints the positions; at the end it
 * prints what the player's listener recorded and destroys the scene.
 */
using System;
using CarPhy;
using UnityEngine;

namespace CarPhy.Example
{
    /////////////////////////////////////////////////
    // Program
    //        The game's part: builds the world and the cars, then calls
    //        them every frame for about 20 seconds at 60 frames a second
    /////////////////////////////////////////////////
    public static class Program
    {
        /// <summary>
        /// Fixed step passed to every car update and used to turn the frame count into seconds, so
        /// frame 360 is exactly 6 seconds and the loop of 1200 frames covers 20.
        /// </summary>
        const float DELTA_TIME = 1f / 60;

        public static void Main()
        {
            // The constructor also fills the shared AISampleList with the lap, and RunIn reads
            // sample 0 of that list, so the scene must exist before the first RunIn call.
            TrackScene scene = new TrackScene();
            NotifyLog log = new NotifyLog();

            // Only the player's model comes from CreatePlayerModel, which adds a chain of named
            // child objects and four offset points beneath the root.
            GameObject playerModel = scene.CreatePlayerModel(TrackScene.RunIn(0).mStartPos);
            CarCPPlayer player = new CarCPPlayer(playerModel.transform, playerModel.GetComponent<Rigidbody>());
            player.SetCarParam(TrackScene.CreateCarParam());
            player.ResetPosition(TrackScene.RunIn(0).mStartPos);
            // RunIn(side) adds (side, 0, -10) to the first lap sample, which is LapPoint(0) =
            // (-50, 0, 0); the player therefore starts at (-50, 0, -10) and the AI at (-55, 0,
            // -10).
            player.SetAIOffset(TrackScene.RunIn(0));
            // Only the player gets a listener, so the log printed at the end holds the player's
            // notifications alone.
            player.SetCarPhyNotify(log);

            GameObject aiModel = scene.CreateCarModel("AI", TrackScene.RunIn(-5).mStartPos);
            CarCPAI ai = new CarCPAI(aiModel.transform, aiModel.GetComponent<Rigidbody>());
            ai.SetCarParam(TrackScene.CreateCarParam());
            ai.SetAIOffset(TrackScene.RunIn(-5));

            GameObject hinderModel = scene.CreateCarModel("Hinder", Vector3.zero);
            CarCPHinder hinder = new CarCPHinder(hinderModel.transform, hinderModel.GetComponent<Rigidbody>());
            hinder.SetCarParam(TrackScene.CreateCarParam());
            hinder.SetStartIndex(300, new Vector3(0, 0, 4));

            AIBase[] cars = { player, ai, hinder };
            CarController controller = new CarController();
            for (int frame = 0; frame < 60 * 20; frame++)
            {
                float time = frame * DELTA_TIME;
                // Until frame 60, one second in, EnableControl stays unset and Run has not been
                // called for the hinder.
                if (frame == 60)
                {
                    // The race starts
                    foreach (AIBase car in cars)
                    {
                        car.EnableControl = true;
                    }
                    hinder.Run();
                }
                // Left key held from 6 to 7 seconds, else the car drives itself
                controller.IsLeftKeyDown = time >= 6f && time < 7f;
                // Auto drive is off exactly while the key is held, which is frames 360 to 419.
                controller.IsAutoDrive = !controller.IsLeftKeyDown;
                // The same controller object is handed over again every frame after its flags
                // change.
                player.SetController(controller);
                if (frame == 60 * 10)
                {
                    player.SpeedUp();
                }
                if (frame == 60 * 15)
                {
                    player.OnCollisionEnter(new Collision(scene.mWall));
                }

                // Each car gets Update and then UpdateNormal before the next car moves, in the
                // order player, AI, hinder.
                foreach (AIBase car in cars)
                {
                    car.Update(DELTA_TIME);
                    car.UpdateNormal(DELTA_TIME);
                }

                // Prints at frames 0, 60 and so on up to 1140, which gives twenty lines for
                // seconds 0 to 19.
                if (frame % 60 == 0)
                {
                    Console.WriteLine("{0,4:F0}s  player {1}  speed {2,5:F1}  ai {3}  hinder {4}", time,
                        playerModel.transform.position, player.Velocity.magnitude / DELTA_TIME,
                        aiModel.transform.position, hinderModel.transform.position);
                }
            }

            Console.WriteLine("The player's listener was told:");
            foreach (string told in log.mTold)
            {
                Console.WriteLine("  " + told);
            }
            // Runs after the log is printed and removes the cars' models along with the road,
            // patches and wall.
            scene.Destroy();
        }
    }
}
