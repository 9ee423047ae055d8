/*
 * Connection and registration states. They are numbered from 0 in the order declared.
 */
namespace NordeRexSharedProject
{
	internal enum BOCConnectStatusTypes
	{
		initializing,
		unregistered,
		registered,
		connection_error_unregistered,
		connection_error_registered,
		clock_error,
		expiration_error,
		internal_error_unregistered,
		internal_error_registered,
		MIB_VAL_BR_MYSORACLIENTSTATUS_DNSERROR_A,
		MIB_VAL_BR_MYSORACLIENTSTATUS_DNSERROR_B,
		MIB_VAL_BR_MYSORACLIENTSTATUS_DISABLE_A,
		MIB_VAL_BR_MYSORACLIENTSTATUS_DISABLE_B,
		undefined_error,
	}
}
