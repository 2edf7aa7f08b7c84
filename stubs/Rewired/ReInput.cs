// Stand-in for Rewired's ReInput (the game's input library): not ready and no joystick until the host plugs one in.
using System.Collections.Generic;

namespace Rewired
{
    public static class ReInput
    {
        public static bool isReady => controllers.Joysticks.Count > 0;
        public static PlayerHelper players { get; } = new PlayerHelper();
        public static ControllerHelper controllers { get; } = new ControllerHelper();

        /// <summary>Host side: a joystick is connected and assigned to player 0, as Rewired does on connection.</summary>
        public static Joystick PlugIn(string name)
        {
            var joystick = new Joystick(name);
            controllers.Joysticks.Add(joystick);
            players.GetPlayer(0).controllers.Joysticks.Add(joystick);
            return joystick;
        }

        public static void UnplugAll()
        {
            controllers.Joysticks.Clear();
            foreach (Player player in players.All) player.controllers.Joysticks.Clear();
        }
    }

    public sealed class PlayerHelper
    {
        internal readonly List<Player> All = new List<Player>();

        public Player GetPlayer(int playerId)
        {
            while (All.Count <= playerId) All.Add(new Player());
            return All[playerId];
        }
    }

    public sealed class Player
    {
        public ControllerHelper controllers { get; } = new ControllerHelper();
    }

    public sealed class ControllerHelper
    {
        public IList<Joystick> Joysticks { get; } = new List<Joystick>();
        public int joystickCount => Joysticks.Count;
    }
}
