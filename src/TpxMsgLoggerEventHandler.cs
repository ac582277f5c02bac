namespace DRAVEVIO.Robotics.Processes.Gap
{
	/// <summary>
	/// Handler for the DebugTpxErrors event fired by the DRAVEVIO.Robotics.Interpreter object when 
	/// the interpreter generates diagnostic errors (both compile-time and runtime)
	/// </summary>
	public delegate void TpxMsgLoggerEventHandler(object sender, TpxMsgLoggerEventArgs e);
}
