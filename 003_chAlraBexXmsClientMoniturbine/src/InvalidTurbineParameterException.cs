using System;

namespace ch.AlraBex.Xms.Client.Moniturbine
{
    /// <summary>
    /// Thrown when a turbine item is given a value it cannot take, such as an index past the
    /// native count or a negative angle, diameter or clearance.
    /// </summary>
    public class InvalidTurbineParameterException : Exception
    {
        public InvalidTurbineParameterException(string message) : base(message)
        {
        }
    }
}
