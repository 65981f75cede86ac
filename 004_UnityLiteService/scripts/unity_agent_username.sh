#!/bin/sh
# The user the agent (Unity_Agent) runs as; nothing when it does not run.
pid=$(pgrep -o -f Unity_Agent) && ps -o user= -p "$pid"
