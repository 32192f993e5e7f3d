namespace GaldaTec.CloudDB
{
    //==============================================================
    // The invite code (licence plate) of an online game, as the back end hands it out.
    public class GameCode
    {
        //==============================================================
        readonly string code;

        //==============================================================
        public GameCode(string code)
        {
            this.code = code;
        }

        //==============================================================
        public override string ToString()
        {
            return code;
        }

        //==============================================================
        public static explicit operator string(GameCode gameCode)
        {
            return gameCode.code;
        }
    }
}
