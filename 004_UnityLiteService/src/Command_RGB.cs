using Unity_Common_Lib;
using System;
using System.Drawing;
using System.Net.Sockets;
using System.Runtime.ConstrainedExecution;
using System.Threading.Tasks;

namespace Unity_Lite_Service
{
    class Command_RGB : Command
    {
        public Command_RGB()
        {
            name = "RGB";
            keyword = "rgb";
            description = "rgb - Red, Green and Blue will flash on the screen respectively. 'rgb bsp' - Minimises BroadSign while playing rgb. 'rgb bsp off' - Turns off rgb. 'rgb bsp on 120' - Plays rgb for 2 minutes. 'rgb bsp custom 255,0,0' - Plays Red as Default.";
            tooltip = "RGB";
        }
        public static bool RGBCallback = false;
        public static bool RGBResponseResult = false;
        public static string RGBResponseResultText = "";
        public override LOG_TYPE Execute(string[] args, out string result, string ext, string replyTo = "")
        {
            try
            {
                RGBCallback = false;
                RGBResponseResult = false;
                RGBResponseResultText = "";
                
                string rgbMsg = "";

                // Gestion display coords
                Rectangle total = Display.GetTotalDisplayBounds();
                rgbMsg = (total.X).ToString() + " " + (total.Y).ToString() + " " + (total.Width).ToString() + " " + (total.Height).ToString();
                for (int i = 0; i < args.Length; i++)
                {
                    rgbMsg += " ";
                    rgbMsg += args[i];

                }//Loop

                // Trigger interface with multiple helpers
                InterfaceSend.TriggerRGB(null, rgbMsg, true);

                // Start task for callback
                Task CallbackTask = Task.Factory.StartNew(() => Callback());

                // Wait for response
                if (CallbackTask.Wait(TimeSpan.FromSeconds(5)))
                {
                    if (RGBResponseResult)
                    {
                        result = RGBResponseResultText;
                        return LOG_TYPE.SUCCESS;
                    }
                    else
                    {
                        result = RGBResponseResultText;
                        return LOG_TYPE.FAIL;
                    }

                }
                else
                {

                    result = "Failed to run RGB";
                    return LOG_TYPE.FAIL;

                }//If else

            }
            catch (Exception ex)
            {
                Log.WriteToLog("ERR Exception RGB: " + ex.Message, Log.LogType.INFO, true);

            }//Try-catch
            

            result = "Error executing RGB Command!";
            return LOG_TYPE.FAIL;

        }//execute

        public static void Callback()
        {

            try
            {

                // Wait until receive packet
                while (!RGBCallback);


            }
            catch (Exception ex)
            {
                Log.WriteToLog("ERR Callback: " + ex.Message, Log.LogType.ERROR, true);
            }

        }// callback

    }//Command_RGB
}//Namespace
