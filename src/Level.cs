using System;
using System.Collections.Generic;
using UnityEngine;

public class Level
{
  public Network m_network = new Network();
  public List<Machine> m_machines = new List<Machine>();
  public Machine m_userMachine;

  public const int EXECLIMIT = 10000;

  public delegate void SpecGen(out List<object> input,
      out List<object> expectedOutput);

  // m_expectedOutput is the expected output the level and is what we check
  //  against to win the level.
  // m_originalInput is (as expected) the original input for the level.
  // m_input is what we play with while stepping through the level, i.e.
  //  what we call setInput with.
  public List<object> m_expectedOutput;
  public List<object> m_originalInput;
  public List<object> m_input;
  public List<object> m_output;

  public SpecGen m_levelGenerator;

  public delegate void MachineSetup(List<Machine> machines);

  public MachineSetup m_machineSetup;

  public LevelLoader.LEVEL_ENUM m_level;

  public List<Machine> m_executingMachines = new List<Machine>();

  public int m_tick;

  public string m_levelDescription = string.Empty;

  public bool m_setupDone;

  public Level(LevelLoader.LEVEL_ENUM level)
  {
    this.m_level = level;
  }

  public void setLevelDescription(string levelDescription)
  {
    this.m_levelDescription = levelDescription;
  }

  public void setLevelGenerator(SpecGen levelGenerator)
  {
    this.m_levelGenerator = levelGenerator;
  }

  public void setMachineSetup(MachineSetup m)
  {
    this.m_machineSetup = m;
  }

  public void reset()
  {
    this.m_setupDone = false;
    this.m_expectedOutput = null;
    this.m_output = null;
    foreach (var m in this.m_machines)
    {
      m.softReset();
    }
  }

  /// <summary>
  /// The first machine added becomes the user machine, so add it before any others.
  /// </summary>
  public void addMachine(Machine m, string code = null)
  {
    m.setNetwork(this.m_network);
    this.m_machines.Add(m);
    if (code != null)
    {
      m.insertCode(Compiler.compile(code));
    }
    if (m_userMachine == null)
    {
      m_userMachine = m;
    }
  }

  /***
   * Call to see if the level has been finished. If the win condition holds,
   * the level is recorded as won and success is reported on the user machine.
   */
  public bool isWon()
  {
    // Checking has side effects: a win is recorded and saved, and failure reasons are written to
    // the user machine's terminal.
    bool won = checkWinCondition();
    if (won)
    {
      GameState.Instance.addToWon(m_level);
      m_userMachine.addToTerminalMessages("Success!");
    }
    return won;
  }

  public bool checkWinCondition()
  {
    if (m_levelGenerator != null)
    {
      // Null until setup has run, so a level that was never stepped cannot count as won.
      if (m_expectedOutput == null || m_output == null)
      {
        return false;
      }
      // Input is consumed from m_input during play, so anything left means the program stopped
      // before reading it all.
      if (m_input.Count != 0)
      {
        m_userMachine.addToTerminalMessages("All of input was not read.");
        return false;
      }
      if (m_output.Count != m_expectedOutput.Count)
      {
        m_userMachine.addToTerminalMessages("Wrong output length, expected: " 
                                            + m_expectedOutput.Count 
                                            + ", got: " 
                                            + m_output.Count);
        return false;
      }
      for (int i = 0; i < m_output.Count; i++)
      {
        // Using Equals over == as == won't work for strings :(
        if (!m_expectedOutput[i].Equals(m_output[i]))
        {
          m_userMachine.addToTerminalMessages("Mismatched output, expected: "
                                              + m_expectedOutput[i]
                                              + ", got: "
                                              + m_output[i]);
          return false;
        }
      }
      return true;
    }
    // Else.. we're just checking that the non-user machines are hacked.
    if (m_machines.Count == 1)
    {
      return true;
    }
    foreach (var m in m_machines)
    {
      if (m == m_userMachine)
      {
        continue;
      }
      if (!m.getHacked())
      {
        m_userMachine.addToTerminalMessages("Failure, " + m.getName() + " was not hacked.");
        return false;
      }
    }
    return true;
  }

  /**
   * Runs through the level until every machine is done, throwing once the
   * execution limit is exceeded.
   */
  public bool run(bool trace = false)
  {
    // Loops while step reports false, which means not every machine is done; it stops once step
    // returns true.
    int loop = 0;
    bool notDone = false;
    do
    {
      loop++;
      notDone = !step(trace: trace);
      // The limit counts calls to step, not ticks: with 3 machines one tick can take several
      // calls, since each call runs only the machines still executing.
      if (loop > EXECLIMIT)
      {
        throw new SystemException("Number of maximum system execution "
            + "cycles broken: "
            + EXECLIMIT
            + " (program ran for too long).", 
            GameException.GAME_EXCEPTION_TYPE.MACHINE_NUM_EXEC_BROKEN);
      }
    } while (notDone);
    // Always false; completion is reported through isWon inside step.
    return false;
  }

  /**
   * Step through the entire level one instruction across all machines.
   *
   * A tick has completed when all non-error machines have been executed.
   */
  public bool step(bool trace = false)
  {
    if (!this.m_setupDone)
    {
      setup();
    }
    // Start a new tick once every machine has been executed.
    if (this.m_executingMachines.Count == 0)
    {
      // Copies the list so machines removed as they finish do not alter m_machines.
      this.m_executingMachines = new List<Machine>(this.m_machines);
      m_tick++;
      // The network advances once per tick, before any machine runs in that tick.
      this.m_network.tick();
      if (trace)
      {
        Debug.Log("Tick: " + this.m_tick);
      }
    }

    var machinesToRemove = new List<Machine>();

    int numDone = 0;
    foreach (var m in this.m_executingMachines)
    {
      var newState = m.execute(trace);
      // Machines in a state other than RUNNING are dropped for the rest of this tick.
      if (newState != Machine.MACHINE_STATE.RUNNING)
      {
        machinesToRemove.Add(m);
      }
      if (newState == Machine.MACHINE_STATE.DONE)
      {
        numDone++;
      }
      // Output is gathered only when a level generator created m_output.
      if (m_output != null)
      {
        m_output.AddRange(m.getOutput());
      }
    }
    
    foreach (var machine in machinesToRemove)
    {
      this.m_executingMachines.Remove(machine);
    }

    // Finished only when every machine reports DONE in this same call; a machine that stopped for
    // any other reason keeps the level from finishing.
    bool done = numDone == this.m_machines.Count;
    if (done)
    {
      isWon();
    }
    return done;
  }

  public void setup()
  {
    // Drops any half-finished tick so the first step starts tick 1.
    this.m_executingMachines.Clear();
    this.m_tick = 0;
    Machine.updateTimestamp();
    
    foreach (var m in this.m_machines)
    {
      m.softReset();
    }

    if (this.m_machineSetup != null)
    {
      this.m_machineSetup(this.m_machines);
    }

    if (this.m_levelGenerator != null)
    {
      this.m_levelGenerator(
          out this.m_input,
          out this.m_expectedOutput);
      this.m_output = new List<object>();
      // Checked after m_output is assigned, so a failed generator still leaves an empty output
      // list.
      if (this.m_input == null || this.m_expectedOutput == null)
      {
        throw new SystemException("If level generator is present, input and expected output must be set.", GameException.GAME_EXCEPTION_TYPE.LEVEL_GEN_FAILURE);
      }
      // Copied before play because m_input is consumed while the user machine reads it.
      this.m_originalInput = new List<object>(this.m_input);

      m_userMachine.setInput(this.m_input);
    }
    this.m_setupDone = true;
  }

}
