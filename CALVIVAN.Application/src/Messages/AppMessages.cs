/*
 * Defines message kinds plus helpers that wrap an optional callback in an AppMessage and publish
 * it through MessageManager.Instance. Each helper fixes the generic argument: object for scan
 * messages, SearchUserControl for filtering, and an IRequest type for CMC statistics.
 * FilterMessages and CMCStatisticsMessages set the kind themselves, while ScanMessages takes it
 * from the caller.
 */
using System;
using System.ComponentModel.DataAnnotations;
using APTAT.Core.CMC;
using CALVIVAN.Application.Models;
using CALVIVAN.Application.Views;

namespace CALVIVAN.Application.Messages
{
	public enum MessageTypes
	{
		[Display(Description = "START SCAN")]
		StartScan,
		[Display(Description = "STOP SCAN")]
		StopScan,
		FilterTarget,
		CMCStatistics
	}

	public static class AppMessages
	{
		public class AppMessage<T>
		{
			/// <summary>
			/// Type and Action are assigned only here because their setters are private; a default
			/// Send call leaves Action null.
			/// </summary>
			public AppMessage(MessageTypes type, Action<T> action)
			{
				Type = type;
				Action = action;
			}

			public MessageTypes Type { get; private set; }

			public Action<T> Action { get; private set; }
		}

		public static class ScanMessages
		{
			public static void Send(MessageTypes type, Action<object> action = null)
			{
				var message = new AppMessage<object>(type, action);
				MessageManager.Instance.PublishMessage(message);
			}
		}

		public static class FilterMessages
		{
			public static void Send(Action<SearchUserControl> action = null)
			{
				var message = new AppMessage<SearchUserControl>(MessageTypes.FilterTarget, action);
				MessageManager.Instance.PublishMessage(message);
			}
		}

		public static class CMCStatisticsMessages<T> where T : IRequest
		{
			public static void Send(Action<T> action = null)
			{
				var message = new AppMessage<T>(MessageTypes.CMCStatistics, action);
				MessageManager.Instance.PublishMessage(message);
			}
		}
	}
}
