using System;

namespace Unity_Lite_Service
{
    public class UnitRegistration
    {
        private bool registered = false;
        private string message = "";

        public UnitRegistration() { 
        
        }//Contstructor

        public void SetRegistered(bool status)
        {
            try
            {
                registered = status;
                RegistrationSend.SendRegistrationStatus(null, registered, true);

                if (status)
                {
                    string rMessage = "Unit has successfully registered itself as Unit Id: " + UnityController.UnitInfo.unitInfoStructure.unitId.ToString() + ".";
                    message = rMessage;
                    RegistrationSend.SendRegistrationMessage(null, rMessage, true);
                }


            }
            catch (Exception)
            {

            }
        }//SetRegistered

        public bool GetRegistrationStatus()
        {
            return registered;
        }//GetRegistrationStatus

        public void SetErrorMessage(string message)
        {
            try
            {
                this.message = message;
                RegistrationSend.SendRegistrationMessage(null, message, true);

            }
            catch (Exception)
            {

            }
        }//SetRegistered

        public string GetMessage()
        {
            return this.message;
        }//GetRegistrationStatus


    }//UnitRegistration
}//Namespace
