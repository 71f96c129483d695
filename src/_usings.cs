global using System;

global using System.Linq;

global using System.ComponentModel.DataAnnotations;

global using static System.Console;

global using StdUnit.Outbox;

global using static StdUnit.Outbox.OutboxEvent;

global using MeldeRo.Traces.Core.Entities;
