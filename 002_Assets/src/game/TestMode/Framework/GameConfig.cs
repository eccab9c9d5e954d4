using System;

namespace SpeedRunning.Config
{
    public static class GameConfig
    {
        // The one setting that points the game at its servers: SPEEDRUNNING_SERVER ("host:port" of the game server)
        // and SPEEDRUNNING_FILES (base URL of the game-file server), both on this machine unless set otherwise.
        public static readonly string GameServer = Environment.GetEnvironmentVariable("SPEEDRUNNING_SERVER") ?? "127.0.0.1:7000";
        public static readonly string FileServerUrl = Environment.GetEnvironmentVariable("SPEEDRUNNING_FILES") ?? "http://127.0.0.1:8000/";

        // Highest levels (constants 1-3; set again after each data-file update).
        public static int MaxCharacterLevel = DataTableManager.GetConstantValue(1);
        public static int MaxSkateBoardLevel = DataTableManager.GetConstantValue(2);
        public static int MaxTreasureLevel = DataTableManager.GetConstantValue(3);

        // Coin price of each pre-run item (ItemBuyIndex).
        public static readonly uint[] ItemPrice = new uint[] { 300, 300, 300, 500, 800 };

        // Ability ids of a bonus level: level L of HP, balloon score and coins is 0 + L, 500 + L and 1000 + L.
        public static int GetHPAbilityID(byte level) { return level; }
        public static int GetScoreAbilityID(byte level) { return 500 + level; }
        public static int GetMoneyAbilityID(byte level) { return 1000 + level; }
    }
}
