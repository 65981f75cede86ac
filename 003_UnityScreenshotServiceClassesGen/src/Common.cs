namespace Unity_Screenshot_Service.Classes.General
{
    class Common : RS232_Display_Controller.Classes.Common
    {
    }
}
