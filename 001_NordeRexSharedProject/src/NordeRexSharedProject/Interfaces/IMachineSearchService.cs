/*
 * Searches for machines asynchronously within a timeout and returns an error code with the
 * collected SNMP data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Library.Network.Snmp;
using NordeRexSharedProject.Models;

namespace NordeRexSharedProject.Interfaces
{
	public interface IMachineSearchService
	{
		Task<Tuple<ErrorCode, List<AsyncOidData>>> SearchMachineAsync(int timeout);
		void CancelSearchMachine();
	}
}
