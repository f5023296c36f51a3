namespace ZalbeLor.UserInterfaceForms
{
    /// <summary>
    /// Red is the zero value, so an unset colour shows red, not the amber undetermined state.
    /// </summary>
    public enum ConnectionIconColour
    {
        /// <summary>
        /// issue with connection status;
        /// </summary>
        Red,

        /// <summary>
        /// undetermined connection or internet status;
        /// or not logged in - internet status setting only 
        /// </summary>
        Amber,

        /// <summary>
        /// Connection and internet working
        /// </summary>
        Green
    }
}
